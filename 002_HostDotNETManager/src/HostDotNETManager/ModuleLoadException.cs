/*
 * Exception for failures while loading a module, with message, inner-exception and serialization
 * constructors; Nested holds fixed text for a secondary failure.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization.Formatters;

namespace HostDotNETManager
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
		
		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public ModuleLoadException(string message, Exception innerException) : base (message, innerException)
		{
		}
		public ModuleLoadException(string message) : base (message)
		{
		}
	}// class ModuleLoadException
}
