namespace Network
{
    /// <summary>
    /// What the UDP and TCP servers share with their views: an error message and a request to
    /// reset the list.
    /// </summary>
    abstract class BaseUdpTcpServer
    {
        public delegate void ErrorMsgHandler(object sender, string e);
        public event ErrorMsgHandler ErrorMsgEvent;

        public delegate void EventListReset();
        public event EventListReset ListReset;

        protected void OnErrorMsg(string message)
        {
            ErrorMsgEvent?.Invoke(this, message);
        }
    }
}
