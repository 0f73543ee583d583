/*
 * A Remoting context attribute that, when an object carrying it is constructed, adds a new
 * PermissionProperty to the properties of its new context.
 */
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;

namespace Core.Security
{
    public class PermissionAttribute : ContextAttribute
    {
        public PermissionAttribute()
            : base("PermissionAttribute")
        {

        }

        public override void GetPropertiesForNewContext(IConstructionCallMessage ctorMsg)
        {
            ctorMsg.ContextProperties.Add(new PermissionProperty());
        }
    }
}
