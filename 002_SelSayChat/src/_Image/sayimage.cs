using System.Windows.Forms;
using SelSayChat.Properties;

namespace _Image
{
    /// <summary>
    /// 程序所用的图片.
    /// </summary>
    public class sayimage
    {
        public sayimage()
        {
            // Each instance gets its own PictureBox; LOGO is only set here.
            this.LOGO = new PictureBox { Image = Resources._LOGO };
        }

        /// <summary>
        /// 用户列表中的默认头像.
        /// </summary>
        public PictureBox LOGO { get; private set; }
    }
}
