/*
 * Overrides TypeToCreate so the annotated class becomes the type argument of GraphNodeWrapper<>;
 * for example, Foo yields GraphNodeWrapper<Foo>.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ZALVATIA
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class GraphNodeWrapperAttribute : GraphNodeAttribute
	{
		public GraphNodeWrapperAttribute(string nodePath) : base(nodePath)
		{

		}

		public override Type TypeToCreate(Type fromType)
		{
			return typeof(GraphNodeWrapper<>).MakeGenericType(fromType);
		}
	}
}
