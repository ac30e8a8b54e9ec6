using System;

namespace Tool.Event
{
    /// <summary>
    /// 控件上的操作：Result为操作名，USER_ID与USER_NAME为操作所涉的用户.
    /// </summary>
    public class MyControlEventArgs : EventArgs
    {
        public MyControlEventArgs(bool handled, string result)
        {
            this.Handled = handled;
            this.Result = result;
        }

        public bool Handled { get; private set; }

        public string Result { get; private set; }

        public string USER_ID { get; set; }

        public string USER_NAME { get; set; }
    }
}
