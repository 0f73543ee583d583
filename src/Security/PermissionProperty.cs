using System;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;


namespace Core.Security
{
	/// <summary>
	/// A context property that gets included in every context created in our domain
	/// as contexts are being created.
	/// </summary>
	internal class PermissionProperty : IContextProperty, IContributeObjectSink
	{
		#region IContextProperty methods

		/// <summary>
		/// Called when the context is frozen.
		/// </summary>
		public void Freeze(Context newContext) { }

		/// <summary>
		/// Determines whether this context is OK for the new context.
		/// If it returns false, then a new context is created.
		/// </summary>
		public bool IsNewContextOK (Context newCtx)
		{
			// Accepting every context means the property never forces a new one to be created.
			return true;
		}

		/// <summary>
		/// The name of the PermissionProperty.
		/// </summary>
		public string Name { get { return "PermissionProperty"; } }
				

		#endregion
		
		#region IContributeObjectSink members

		/// <summary>
		/// Puts PermissionAspect in front of the next sink, so every message to the object passes
		/// through it before the rest of the chain.
		/// </summary>
		public IMessageSink GetObjectSink(MarshalByRefObject obj, IMessageSink nextSink)
		{
			return new PermissionAspect(nextSink);
		}

		#endregion
	}
}
