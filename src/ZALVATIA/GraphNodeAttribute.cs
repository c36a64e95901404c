/*
 * Class-level attribute that carries a path string. TypeToCreate names the type to instantiate,
 * which here is the annotated type itself, and subclasses may override it.
 */
using System;

namespace ZALVATIA
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class GraphNodeAttribute : Attribute
	{
		private string nodePath = string.Empty;

		public GraphNodeAttribute(string nodePath)
		{
			this.nodePath = nodePath;
		}

		public string NodePath
		{
			get
			{
				return nodePath;
			}
		}

		public virtual Type TypeToCreate(Type fromType)
		{
			return fromType;
		}
	}
}
