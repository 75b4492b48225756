using System;
using System.Collections.Generic;

namespace Encore.DI
{
	/// <summary>
	/// The objects that the program registers by name.
	/// </summary>
	public static class DIContext
	{
		private static readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

		/// <summary>
		/// Registers the object under the name, replacing any before it.
		/// </summary>
		public static void Register(string name, object instance)
		{
			lock (_objects)
			{
				_objects[name] = instance;
			}
		}

		/// <summary>
		/// The object registered under the name; an unknown name throws.
		/// </summary>
		public static object GetObject(string name)
		{
			lock (_objects)
			{
				object instance;
				if (!_objects.TryGetValue(name, out instance))
					throw new ArgumentException("No object is registered under " + name + ".", "name");
				return instance;
			}
		}
	}
}
