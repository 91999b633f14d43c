/*
 * Callback contract: receives an event name and its parameter values.
 */
using System;
namespace SpySharpLibrary
{
	public interface ISpySharpCallback
	{
		void	EventCallback(System.String name, System.Object[] parameters);
	}
}
