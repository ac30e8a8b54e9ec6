/*
 * A serializable chat message that carries text, send time, a flag for attached foreign objects, a
 * sorted emotion table, font, colour and an RTF string. Each constructor stamps the current time
 * and sets the same defaults before applying its arguments, so a message always starts with a
 * 9-point font, black text and an empty RTF string.
 */
using System;
using System.Drawing;

using ESFramework.Engine.ContractStyle.Stream;
using ESBasic.Collections;
namespace ESFramework.Demos.Core
{
    [Serializable]
    public class TextChatContract : BaseSerializeContract
    {
        /// <summary>
        /// Text and the emotion table stay null here, so readers of Text and LocalEmotionArray must
        /// handle null.
        /// </summary>
        public TextChatContract()
        {
            // DateTime.Now gives local time taken when the object is built; callers who need a
            // different time must assign TimeSended.
            this.timeSended = DateTime.Now;
            this.text = null;
            this.containsForeignObject = false;
            this.localEmotionArray = null;
            this.font = new Font("UnreadableFontName", 9f);
            this.foreColor = Color.Black;
            this.rtf = "";
        }
        /// <summary>
        /// Only the text is taken from the caller; every other field keeps the parameterless
        /// defaults.
        /// </summary>
        public TextChatContract(string _text)
        {
            this.text = null;
            this.containsForeignObject = false;
            this.localEmotionArray = null;
            this.timeSended = DateTime.Now;
            this.font = new Font("UnreadableFontName", 9f);
            this.foreColor = Color.Black;
            this.rtf = "";
            this.text = _text;

        }
        /// <summary>
        /// After the defaults are set, every field except the send time and RTF is overwritten; a
        /// null _font or _ary is stored as given and replaces the default.
        /// </summary>
        public TextChatContract(string _text, bool _containsForeignObject, SortedArray<int, uint> _ary, Font _font, Color _foreColor)
        {
            this.text = null;
            this.containsForeignObject = false;
            this.localEmotionArray = null;
            this.timeSended = DateTime.Now;
            this.font = new Font("UnreadableFontName", 9f);
            this.foreColor = Color.Black;
            this.rtf = "";

            this.text = _text;
            this.containsForeignObject = _containsForeignObject;
            this.localEmotionArray = _ary;
            this.font = _font;
            this.foreColor = _foreColor;
        }
        
        /// <summary>
        /// 消息发送时间。
        /// </summary>
        public DateTime TimeSended
        {
            get { return timeSended; }
            set { timeSended = value; }
        }

        /// <summary>
        /// 聊天文本内容。
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }



        /// <summary>
        /// 包含外部对象（如用于聊天的图片或应用程序包）。
        /// </summary>
        public bool ContainsForeignObject
        {
            get { return containsForeignObject; }
            set { containsForeignObject = value; }
        }

        public SortedArray<int, uint> LocalEmotionArray
        {
            get { return localEmotionArray; }
            set { localEmotionArray = value; }
        }

        public Font Font
        {
            get { return font; }
            set { font = value; }
        }

        public Color ForeColor
        {
            get { return foreColor ; }
            set { foreColor = value; }
        }

        /// <summary>
        /// No constructor fills this beyond the empty string, so it stays empty until a caller
        /// assigns it.
        /// </summary>
        public string Rtf
        {
            get { return rtf; }
            set { rtf = value; }
        }

        

        private DateTime timeSended;

        private string text;
        
   
        private bool containsForeignObject;
        private SortedArray<int, uint> localEmotionArray;

        private Font font;
        private Color foreColor;
        private string rtf;
    }
}
