// The graph nodes name the connector types nested in GraphNodeConnector without the outer class.
global using ExecutionFlow = ZALVATIA.GraphNodeConnector.ExecutionFlow;
global using ConnectorFlags = ZALVATIA.GraphNodeConnector.ConnectorFlags;
