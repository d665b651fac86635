/*
 * Signals user-service failures and carries the name of the user involved, which defaults to
 * "<unknown>". The name survives serialisation because GetObjectData writes it under the key that
 * the serialisation constructor reads back, alongside the base exception data.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class UserServiceException : ApplicationException
    {
        private string m_strUserName = "<unknown>";

        public UserServiceException()
        {
        }

        public UserServiceException(string message) : base(message)
        {
        }

        public UserServiceException(string message, Exception inner) : base(message, inner)
        {
        }

        protected UserServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // This must use the same key as GetObjectData, or reading it back throws.
            m_strUserName = info.GetString("m_strUserName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_strUserName", m_strUserName, typeof(string));
            base.GetObjectData(info, context);
        }

        public string UserName 
        { 
            get {return m_strUserName; } 
            set { m_strUserName = value; }
        }
    }
}
