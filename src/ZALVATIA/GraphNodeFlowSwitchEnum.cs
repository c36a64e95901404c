/*
 * Routes execution to one output per member of the enum type named by the Enum Type input. Setup
 * resolves that name by reflection, sets the output count default and rebuilds the outputs from
 * Enum.GetNames; changing the name reruns Setup. Execute picks the output whose label equals the
 * switch value's name followed by the play glyph, so labels and lookup must keep the same format.
 */
using System;
using System.Linq;
using System.Reflection;

namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Switch/Enum")]
    public class GraphNodeFlowSwitchEnum : GraphNodeFlowSwitch<Enum>, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<string> inputConnectorEnumType;

        public GraphNodeFlowSwitchEnum()
        {
            inputConnectorEnumType = AddInputConnector<string>("ENUM", "Enum Type", "Enum Type");
            inputConnectorEnumType.WriteFlag(ConnectorFlags.CollapseConnector, true);

            inputConnectorEnumType.DefaultValueChangedHandler(EnumTypeChanged);
        }

        public void EnumTypeChanged(string oldType, string newType)
        {
            // A null or empty new name leaves the existing outputs in place.
            if (newType != null && newType.Length > 0)
                Setup();
        }

        public override void Setup()
        {
            base.Setup();

            string enumTypeName = inputConnectorEnumType.Value;
            Type enumType = null;

            if (enumTypeName != null && enumTypeName.Length > 0)
                enumType = FindEnumTypeFromString(enumTypeName);
            if (enumType != null)
            {
                string[] enumNames = Enum.GetNames(enumType);
                inputConnectorOutputCount.SetDefaultValue(enumNames.Length);

                // The case list and all output connectors are cleared before rebuilding, so none
                // from an earlier type remain.
                outputConnectorExecutionFlowCase.Clear();
                RemoveAllOutputConnectors();

                for (int n = 0; n < enumNames.Length; n++)
                {
                    // Connector ids follow declaration order (EX0, EX1 and so on), while labels
                    // carry the member name, so a member Red becomes "Red ▶".
                    GraphNodeOutputConnector<ExecutionFlow> outputConnectorFlow = AddOutputConnector<ExecutionFlow>("EX" + n, enumNames[n] + " ▶", "Execution Path", true);
                    if (outputConnectorFlow != null)
                        outputConnectorExecutionFlowCase.Add(outputConnectorFlow);
                }
            }
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            Enum switchValue = inputConnectorSwitch.Value;
            if (switchValue != null)
            {
                // A value whose name matches no output, such as one from another enum or a
                // combined flags value, falls through to a null next node.
                string switchName = switchValue.ToString() + " ▶";
                for (int n = 0; n < outputConnectorExecutionFlowCase.Count; n++)
                {
                    if (String.CompareOrdinal(outputConnectorExecutionFlowCase[n].DisplayName, switchName) == 0)
                    {
                        nextNode = outputConnectorExecutionFlowCase[n].GetExecutionTarget();
                        return true;
                    }
                }
            }
                
            nextNode = null;
            return true;
        }

        protected Type FindEnumTypeFromString(string typeName)
        {
            Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var ass in asses)
            {
                // A full name including the namespace is tried first in each assembly. Failing
                // that, the first enum whose short name matches is taken. A type found by full
                // name that is not an enum is skipped and the search moves on.
                Type type = ass.GetType(typeName);
                if (type == null)
                {
                    var types = from t in ass.GetTypes()
                                where t.IsEnum
                                where String.CompareOrdinal(t.Name, typeName) == 0
                                select t;
                    type = types.FirstOrDefault();
                }
                if (type != null && type.IsEnum)
                    return type;
            }
            return null;
        }
    }
}
