/*
 * Two-input comparison nodes that read a left and a right value of the same type and write a bool
 * to a single Result output. The generic base only creates the three connectors. Each operator has
 * its own empty generic class, and the concrete float, int and string subclasses do the actual
 * comparison in Process. Each Process first runs base.Process and then sets the result. Equal and
 * NotEqual exist for float, int and string. The ordering operators exist only for float and int.
 * String tests use ordinal comparison, so case and culture differences count.
 */
namespace ZALVATIA
{
  using UnityEngine;

  /// <summary>
  /// Generic comparison node.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class GraphNodeComparison<T> : GraphNode 
  {
    #region Member Variables
    //-- Inputs --
    protected GraphNodeInputConnector<T> inputConnectorValue1;
    protected GraphNodeInputConnector<T> inputConnectorValue2;

    //-- Output --
    protected GraphNodeOutputConnector<bool> outputConnectorResult;
    #endregion // Member Variables

    #region Constructor
    /// <summary>
    /// Create comparison node.
    /// </summary>
    public GraphNodeComparison()
      : base()
    {
      // Reference names INA and INB identify the two inputs, while the display names LHS and RHS
      // show which side of the operator each value takes.
      this.inputConnectorValue1 = this.AddInputConnector<T>("INA", "LHS", "Left Hand Side Value");
      this.inputConnectorValue2 = this.AddInputConnector<T>("INB", "RHS", "Right Hand Side Value");

      // There is only one output, a bool, so any comparison node can feed straight into a bool
      // consumer.
      this.outputConnectorResult = this.AddOutputConnector<bool>("OUTA", "Result", "Comparision Result",true);
    }
    #endregion // Constructor
  }

  //-- Equal
  public class GraphNodeComparisonEQ<T> : GraphNodeComparison<T> {}

  [GraphNodeAttribute("Comparison/Equal <float>")]
  public class GraphNodeComparisonEQFloat : GraphNodeComparisonEQ<float>
  {
    public override void Process()
    {
      base.Process();
      // This is exact float equality. Values that differ only by rounding, such as 0.1f + 0.2f
      // against 0.3f, may give false, and NaN never equals anything, not even itself.
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value == this.inputConnectorValue2.Value;
    }
  }

  [GraphNodeAttribute("Comparison/Equal <int>")]
  public class GraphNodeComparisonEQInt : GraphNodeComparisonEQ<int>
  {
    public override void Process()
    {
      base.Process();
      // Plain integer equality, with no tolerance needed.
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value == this.inputConnectorValue2.Value;
    }
  }

  [GraphNodeAttribute("Comparison/Equal <string>")]
  public class GraphNodeComparisonEQString : GraphNodeComparisonEQ<string>
  {
    public override void Process()
    {
      base.Process();
      // CompareOrdinal compares character codes, so "abc" and "ABC" are unequal. Two null strings
      // compare as equal, and null against "" is unequal.
      this.outputConnectorResult.Value = string.CompareOrdinal(this.inputConnectorValue1.Value, this.inputConnectorValue2.Value) == 0;
    }
  }
  //-- Not Equal 
  public class GraphNodeComparisonNEQ<T> : GraphNodeComparison<T> { }

  [GraphNodeAttribute("Comparison/NotEqual <float>")]
  public class GraphNodeComparisonNEQFloat : GraphNodeComparisonNEQ<float>
  {
    public override void Process()
    {
      base.Process();
      // The result is the negation of exact equality. Two NaN inputs therefore give true, and
      // values that differ only by rounding also count as not equal.
      this.outputConnectorResult.Value = !(this.inputConnectorValue1.Value == this.inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Comparison/NotEqual <int>")]
  public class GraphNodeComparisonNEQInt : GraphNodeComparisonNEQ<int>
  {
    public override void Process()
    {
      base.Process();
      this.outputConnectorResult.Value = !(this.inputConnectorValue1.Value == this.inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Comparison/NotEqual <string>")]
  public class GraphNodeComparisonNEQString : GraphNodeComparisonNEQ<string>
  {
    public override void Process()
    {
      base.Process();
      // This is the inverse of the ordinal test above, so differences in case alone make the
      // result true.
      this.outputConnectorResult.Value = !(string.CompareOrdinal(this.inputConnectorValue1.Value, this.inputConnectorValue2.Value) == 0);
    }
  }

  //-- Greater Than 
  public class GraphNodeComparisonGT<T> : GraphNodeComparison<T> { }

  [GraphNodeAttribute("Comparison/GreaterThan <float>")]
  public class GraphNodeComparisonGTFloat : GraphNodeComparisonGT<float>
  {
    public override void Process()
    {
      base.Process();
      // Any comparison involving NaN is false, so a NaN on either side makes GreaterThan output
      // false.
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value > this.inputConnectorValue2.Value;
    }
  }

  [GraphNodeAttribute("Comparison/GreaterThan <int>")]
  public class GraphNodeComparisonGTInt : GraphNodeComparisonGT<int>
  {
    public override void Process()
    {
      base.Process();
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value > this.inputConnectorValue2.Value;
    }
  }

  //-- Greater Than Equal
  public class GraphNodeComparisonGTE<T> : GraphNodeComparison<T> { }

  [GraphNodeAttribute("Comparison/GreaterThanOrEqual <float>")]
  public class GraphNodeComparisonGTEFloat : GraphNodeComparisonGTE<float>
  {
    public override void Process()
    {
      base.Process();
      // With NaN on either side this is also false. For example, 2.0 >= 2.0 is true, and NaN >=
      // NaN is false.
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value >= this.inputConnectorValue2.Value;
    }
  }

  [GraphNodeAttribute("Comparison/GreaterThanOrEqual <int>")]
  public class GraphNodeComparisonGTEInt : GraphNodeComparisonGTE<int>
  {
    public override void Process()
    {
      base.Process();
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value >= this.inputConnectorValue2.Value;
    }
  }

  //-- Less Than 
  public class GraphNodeComparisonLT<T> : GraphNodeComparison<T> { }

  [GraphNodeAttribute("Comparison/LessThan <float>")]
  public class GraphNodeComparisonLTFloat : GraphNodeComparisonLT<float>
  {
    public override void Process()
    {
      base.Process();
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value < this.inputConnectorValue2.Value;
    }
  }

  [GraphNodeAttribute("Comparison/LessThan <int>")]
  public class GraphNodeComparisonLTInt : GraphNodeComparisonLT<int>
  {
    public override void Process()
    {
      base.Process();
      // Strict integer ordering. For example, 3 < 3 is false and 2 < 3 is true.
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value < this.inputConnectorValue2.Value;
    }
  }

  //-- Less Than Equal
  public class GraphNodeComparisonLTE<T> : GraphNodeComparison<T> { }

  [GraphNodeAttribute("Comparison/LessThanOrEqual <float>")]
  public class GraphNodeComparisonLTEFloat : GraphNodeComparisonLTE<float>
  {
    public override void Process()
    {
      base.Process();
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value <= this.inputConnectorValue2.Value;
    }
  }

  [GraphNodeAttribute("Comparison/LessThanOrEqual <int>")]
  public class GraphNodeComparisonLTEInt : GraphNodeComparisonLTE<int>
  {
    public override void Process()
    {
      base.Process();
      // Inclusive integer ordering, so equal values give true.
      this.outputConnectorResult.Value = this.inputConnectorValue1.Value <= this.inputConnectorValue2.Value;
    }
  }
}
