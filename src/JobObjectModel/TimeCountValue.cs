/*
 * Pairs a timestamp with an instance count, two plain read-write properties over private fields.
 */
using System;

namespace JobObjectModel
{
    public class TimeCountValue
    {
        private DateTime mTime;
        public DateTime TimeStamp
        {
            get { return mTime; }
            set { mTime = value; }
        }

        private int _mInstanceCount;
        public int InstanceCount
        {
            get { return _mInstanceCount; }
            set { _mInstanceCount = value; }
        }
    }
}
