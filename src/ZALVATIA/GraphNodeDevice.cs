/*
 * Nodes that expose device state as graph outputs: screen size and orientation, accelerometer
 * readings, and gyroscope data. The screen and accelerometer nodes read Unity's static Screen and
 * Input properties inside Process. Their outputs therefore update whenever the node is processed.
 * The gyroscope node builds each output from a getter delegate that reads Input.gyro directly and
 * ignores the instance argument it is given.
 */
namespace ZALVATIA
{
  using UnityEngine;

  /* Device Nodes */
  /* Screen: Rotation, Dimensions */
  [GraphNodeAttribute("Device/Screen")]
  public class GraphNodeDeviceScreen : GraphNode
  {
    protected GraphNodeOutputConnector<int> outputConnectorWidth;
    protected GraphNodeOutputConnector<int> outputConnectorHeight;
    protected GraphNodeOutputConnector<ScreenOrientation> outputConnectorOrientation;

    public GraphNodeDeviceScreen()
      : base()
    {
      // Width and height are pixel counts taken from Screen in Process.
      this.outputConnectorWidth = AddOutputConnector<int>("SW", "Width", "Screen Width",true);
      this.outputConnectorHeight = AddOutputConnector<int>("SH", "Height", "Screen Height",true);
      this.outputConnectorOrientation = AddOutputConnector<ScreenOrientation>("SO", "Orientation", "Screen Orientation",true);
    }
    public override void Process()
    {
      base.Process();

      this.outputConnectorWidth.Value = Screen.width;
      this.outputConnectorHeight.Value = Screen.height;
      this.outputConnectorOrientation.Value = Screen.orientation;
    }
  }

  /* Accelerometer: Values */
  [GraphNodeAttribute("Device/Accelerometer")]
  public class GraphNodeDeviceAccelerometer : GraphNode
  {
    protected GraphNodeOutputConnector<float> outputConnectorX;
    protected GraphNodeOutputConnector<float> outputConnectorY;
    protected GraphNodeOutputConnector<float> outputConnectorZ;
    protected GraphNodeOutputConnector<Vector3> outputConnectorAsVector;


    public GraphNodeDeviceAccelerometer()
      : base()
    {
      this.outputConnectorX = AddOutputConnector<float>("AX", "x", "Accelerometer X",true);
      this.outputConnectorY = AddOutputConnector<float>("AY", "y", "Accelerometer Y",true);
      this.outputConnectorZ = AddOutputConnector<float>("AZ", "z", "Accelerometer Z",true);
      this.outputConnectorAsVector = AddOutputConnector<Vector3>("AV", "Acceleration", "Accelerometer Value",true);
    }
    public override void Process()
    {
      base.Process();

      // Acceleration is read once into a local, so the separate x, y and z outputs and the vector
      // output all come from the same sample.
      Vector3 acceleration = Input.acceleration;
      this.outputConnectorX.Value = acceleration.x;
      this.outputConnectorY.Value = acceleration.y;
      this.outputConnectorZ.Value = acceleration.z;
      this.outputConnectorAsVector.Value = acceleration;
    }
  }
  /* Gyroscope: Values */
  [GraphNodeAttribute("Device/Gyroscope")]
  public class GraphNodeDeviceGyroscope : GraphNodeGetComplex<Gyroscope>
  {
    public GraphNodeDeviceGyroscope()
      : base()
    {
      // The mode input defaults to Get, since this node only reports values.
      this.inputConnectorMode.SetDefaultValue(GraphNodeWrapper<Transform>.Mode.Get);

      // The delegate ignores its Gyroscope parameter and reads Input.gyro, so the outputs never
      // depend on what is connected to the instance input.
      AddOutput<Quaternion>("GAT", "Attitude", "Gyroscope Attitude", delegate(Gyroscope x) { return Input.gyro.attitude; });
      AddOutput<bool>("GEN", "Enabled", "Is Gyroscope Enabled", delegate (Gyroscope x) { return Input.gyro.enabled; });
      AddOutput<Vector3>("GGV", "Gravity", "Gyroscope Acceleration Vector", delegate (Gyroscope x) { return Input.gyro.gravity; });
      AddOutput<Vector3>("GRR", "Rotation Rate", "Gyroscope Rotation Rate", delegate (Gyroscope x) { return Input.gyro.rotationRate; });
      AddOutput<Vector3>("GRU", "Rotation Rate Unbiased", "Gyroscope Rotation Rate Unbiased", delegate (Gyroscope x) { return Input.gyro.rotationRateUnbiased; });
      AddOutput<float>("GUI", "Update Interval", "Gyroscope Update Interval", delegate (Gyroscope x) { return Input.gyro.updateInterval; });
      AddOutput<Vector3>("GUA", "Update Acceleration", "Gyroscope User Acceleration", delegate (Gyroscope x) { return Input.gyro.userAcceleration; });
    }

    public override void Setup()
    {
      base.Setup();

      // The instance input is hidden and collapsed after base setup, because none of the getters
      // use it.
      this.inputConnectorInstance.WriteFlag(ConnectorFlags.CollapseConnector | ConnectorFlags.HideInInspector, true);
    }
  }
}
