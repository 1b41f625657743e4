/*
 * Holds a value together with the moment it was stored. Both are set only in a constructor and are
 * then exposed read-only.
 */
using System;

namespace LorreTro.RulesManagement
{
    public class BufferedObject<T>
    {
        private T _Content;
        private DateTime _BufferedTime;

        public T Content
        {
            get { return _Content; }
        }

        public DateTime BufferingTime
        {
            get { return _BufferedTime; }
        }

        public BufferedObject(T content, DateTime buffeeringTime)
        {
            _Content = content;
            _BufferedTime = buffeeringTime;
        }

        /// <summary>
        /// Stamps the content with the current local time from DateTime.Now.
        /// </summary>
        public BufferedObject(T content) : this(content, DateTime.Now)
        { }
    }
}
