/*
 * Wraps one value of any type as event data, readable and replaceable through Obj.
 */
using System;

namespace Core.Events
{
    public class EventArgs<T> : EventArgs
    {
        T obj;

        public EventArgs(T obj)
        {
            this.obj = obj;
        }


        public T Obj
        {
            get { return obj; }
            set { obj = value; }
        }
    }
}
