using System;

namespace Core.Events
{
    public class EventArgs<T> : EventArgs
    {
        object obj;

        public EventArgs(T obj)
        {
            this.obj = obj;
        }


        public T Obj
        {
            get { return (T)obj; }
            set { obj = value; }
        }
    }
}
