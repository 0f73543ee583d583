/*
 * Runs a permission check on each synchronous remoting method call before passing the call on.
 * SyncProcessMessage first calls PreProcess, which reads the called method's MethodAttribute and,
 * when its Name is non-empty, passes that name to Permission.CheckException. Only then is the
 * message handed to the next sink in the chain. Asynchronous calls are not forwarded.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace Core.Security
{
    class PermissionAspect : IMessageSink
    {
        private IMessageSink nextSink;

        public PermissionAspect(IMessageSink nextSink)
        {
            this.nextSink = nextSink;
        }

        private void PreProcess(IMessage msg)
        {
            if (!(msg is IMethodMessage))
            {
                return;
            }
            //方法的调用信息，括过参数信息
            IMethodMessage methodMessage = msg as IMethodCallMessage;
            //方法的基本信息
            MethodBase methodBase = methodMessage.MethodBase;

            // Passing false means only attributes declared on this method are found, not inherited
            // ones; the first match is used.
            object[] attrs = methodBase.GetCustomAttributes(typeof(MethodAttribute), false);

            if (attrs.Length > 0)
            {
                MethodAttribute methodAttr = (MethodAttribute)attrs[0];

                if (!string.IsNullOrEmpty(methodAttr.Name))
                {
                    Permission.CheckException(methodAttr.Name);
                }
            }
        }

        #region IMessageSink Members

        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            throw new Exception();
        }

        public IMessageSink NextSink
        {
            get { return nextSink; }
        }

        public IMessage SyncProcessMessage(IMessage msg)
        {
            PreProcess(msg);
            // The check runs before forwarding, so if it throws, the call never reaches the next
            // sink.
            return nextSink.SyncProcessMessage(msg);

        }

        #endregion
    }
}
