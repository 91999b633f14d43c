/*
 * Extends ModuleLoadException with a second exception raised after the primary one, which is kept
 * as InnerException. ToString lays out both between start and end markers. Serialization writes
 * the nested exception under the key "NestedException", and the serialization constructor reads it
 * back under the same key, so the two must stay in step.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace HostDotNETManager
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// {0} is the runtime type, {1} the message, {2} the primary exception text and {3} the
		/// nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
		private Exception nestedException;

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base (message, innerException)
		{
			this.NestedException = nestedException;
		}
		public Exception NestedException
		{
			get
			{
				return this.nestedException;
			}
			set
			{
				this.nestedException = value;
			}
		}	
		public override string ToString()	
		{
			string innerExceptionString;
			string nestedExceptionString;
			if (InnerException != null)
			{
				innerExceptionString = InnerException.ToString();
			}
			else
			{
				innerExceptionString = String.Empty;
			}
			if (NestedException != null)
			{
				nestedExceptionString = NestedException.ToString();
			}
			else
			{
				nestedExceptionString = String.Empty;
			}
			// Missing parts become empty strings, but the markers are always printed.
			return String.Format(formatString, this.GetType(), (Message != null) ? Message : String.Empty, (innerExceptionString != null) ? innerExceptionString : String.Empty, (nestedExceptionString != null) ? nestedExceptionString : String.Empty);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}
	}
}
