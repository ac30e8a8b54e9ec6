// Stand-in for the room web service behind Costom.StaticTool.UserSerLis, kept in a shared file store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RoomService
{
    /// <summary>Room service in UTF-8 files shared by all client processes: users.txt id|name|photo|image,
    /// rooms.txt id|owner|type, members/admins/blacklist.txt room|name, announcements.txt room|text.</summary>
    public class RoomServiceClient
    {
        private static readonly object Gate = new object();
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly string dir;

        /// <summary>Opens the store, creating and seeding it when missing or empty.</summary>
        public RoomServiceClient(string storeDirectory)
        {
            this.dir = Path.GetFullPath(storeDirectory);
            Directory.CreateDirectory(this.dir);
            this.Locked(() =>
            {
                if (Directory.GetFiles(this.dir).All(f => Path.GetFileName(f) == "lock"))
                {
                    string[] names = { "alice", "bob", "carol", "dave" };
                    this.Write("users.txt", names.Select((n, i) => $"{i + 1}|{n}|headimg/{i + 1}.jpg|xiaoerImg/{i + 1}.jpg"));
                    this.Write("rooms.txt", new[] { "1|alice|公开" });
                    this.Write("members.txt", names.Select(n => "1|" + n));
                    this.Write("admins.txt", new[] { "1|alice", "1|bob" });
                }
                return 0;
            });
        }

        /// <summary>Returns the user's photo path, or "".</summary>
        public ArrayList FXSImg(string USERID)
        {
            return this.Locked(() => new ArrayList { this.Find("users.txt", 0, USERID)?[2] ?? "" });
        }

        /// <summary>Returns the user's second image path, or "".</summary>
        public ArrayList UserImg(string USERID)
        {
            return this.Locked(() => new ArrayList { this.Find("users.txt", 0, USERID)?[3] ?? "" });
        }

        /// <summary>Returns id|name|message|nick|true|photo per member; the flag is ignored.</summary>
        public ArrayList ReadLogin(string roomId, string flag)
        {
            return this.Locked(() =>
            {
                string[] room = this.Find("rooms.txt", 0, roomId);
                List<string> admins = this.Names("admins.txt", roomId);
                return new ArrayList(this.Members(room).Select(u => string.Join("|", u[0], u[1],
                    admins.Contains(u[1]) ? "管理员" : "", u[1] == room[1] ? "超级管理员" : "在线用户", "true", u[2])).ToArray());
            });
        }

        /// <summary>Returns id|name per member, or null for an unknown room.</summary>
        public ArrayList GetGroupUser(string roomId)
        {
            return this.Locked(() =>
            {
                string[] room = this.Find("rooms.txt", 0, roomId);
                return room == null ? null : new ArrayList(this.Members(room).Select(u => u[0] + "|" + u[1]).ToArray());
            });
        }

        /// <summary>Returns the admin names of the owner's rooms.</summary>
        public ArrayList ReadRoomAdmin(string roomOwnerName)
        {
            return this.Locked(() => new ArrayList(this.Rows("rooms.txt").Where(r => r[1] == roomOwnerName)
                .SelectMany(r => this.Names("admins.txt", r[0])).Distinct().ToArray()));
        }

        /// <summary>Blacklists the target and drops it from the members; 1 or 0.</summary>
        public int RoomBlackListUser(string roomOwner, string target, string me)
        {
            return this.Manage(roomOwner, target, me, room =>
            {
                this.Set("blacklist.txt", room, target, true);
                this.Set("members.txt", room, target, false);
            });
        }

        /// <summary>Makes the target an admin; 1 or 0.</summary>
        public int RoomAdminUser(string roomOwner, string target, string me)
        {
            return this.Manage(roomOwner, target, me, room => this.Set("admins.txt", room, target, true));
        }

        /// <summary>Removes the target from the admins; 1 or 0.</summary>
        public int DeleteRoomAdminUser(string roomOwner, string target, string me)
        {
            return this.Manage(roomOwner, target, me, room => this.Set("admins.txt", room, target, false));
        }

        /// <summary>Stores the announcement of the user's room (owned, else joined); 0 for blank text or no room.</summary>
        public int GongGao(string userId, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }
            return this.Locked(() =>
            {
                string name = this.Find("users.txt", 0, userId)?[1];
                string room = this.Rows("rooms.txt").Concat(this.Rows("members.txt")).FirstOrDefault(r => name != null && r[1] == name)?[0];
                if (room == null)
                {
                    return 0;
                }
                string line = room + "|" + text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
                this.Write("announcements.txt", this.Lines("announcements.txt")
                    .Where(l => !l.StartsWith(room + "|", StringComparison.Ordinal)).Concat(new[] { line }).ToList());
                return 1;
            });
        }

        private int Manage(string roomOwner, string target, string me, Action<string> change)
        {
            return this.Locked(() =>
            {
                string room = this.Find("rooms.txt", 1, roomOwner)?[0];
                if (room == null || this.Find("users.txt", 1, target) == null
                    || (me != roomOwner && !this.Names("admins.txt", room).Contains(me)))
                {
                    return 0;
                }
                change(room);
                return 1;
            });
        }

        private IEnumerable<string[]> Members(string[] room)
        {
            return room == null ? new string[0][] : this.Names("members.txt", room[0])
                .Select(n => this.Find("users.txt", 1, n)).Where(u => u != null);
        }

        private List<string> Names(string file, string roomId)
        {
            return this.Rows(file).Where(r => r[0] == roomId).Select(r => r[1]).Distinct().ToList();
        }

        private string[] Find(string file, int field, string value)
        {
            return this.Rows(file).FirstOrDefault(r => r[field] == value);
        }

        private void Set(string file, string roomId, string name, bool present)
        {
            string entry = roomId + "|" + name;
            List<string> lines = this.Lines(file).Where(l => l != entry).ToList();
            if (present)
            {
                lines.Add(entry);
            }
            this.Write(file, lines);
        }

        /// <summary>Splits each line on '|', padded so every row has at least four fields.</summary>
        private IEnumerable<string[]> Rows(string file)
        {
            return this.Lines(file).Select(l => (l + "|||").Split('|'));
        }

        private List<string> Lines(string file)
        {
            string path = Path.Combine(this.dir, file);
            return File.Exists(path) ? File.ReadAllLines(path, Utf8).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        private void Write(string file, IEnumerable<string> lines)
        {
            File.WriteAllLines(Path.Combine(this.dir, file), lines, Utf8);
        }

        /// <summary>Runs the body holding the lock file; the byte lock is what excludes other processes on Mono.</summary>
        private T Locked<T>(Func<T> body)
        {
            lock (Gate)
            {
                for (int attempt = 0; ; attempt++)
                {
                    bool held = false;
                    try
                    {
                        using (FileStream stream = new FileStream(Path.Combine(this.dir, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                        {
                            stream.Lock(0, 1);
                            held = true;
                            return body();
                        }
                    }
                    catch (IOException) when (!held && attempt < 500)
                    {
                        Thread.Sleep(20);
                    }
                }
            }
        }
    }
}
