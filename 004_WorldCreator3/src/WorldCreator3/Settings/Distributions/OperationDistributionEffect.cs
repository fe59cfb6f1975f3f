/*
 * Applies a chosen arithmetic operation to one noise result slot when a condition on that slot
 * holds, and does so as injected shader code. GetLogic contributes nothing. GetResultLogic emits a
 * block that reads slot 2 + resultIndex, tests its red channel against ConditionValue, and writes
 * the changed value back into the same slot.
 */
using Annotations;
using SortableList;
using Tuning;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("operationdistributioneffect")]
public class OperationDistributionEffect : DistributionEffect
{
    /// <summary>
    /// The generated code compares Condition with the literals 0, 1 and 2, so these members must
    /// keep this order.
    /// </summary>
    public enum ConditionType
    {
        Always,
        LessThan,
        GreaterThan
    }

    /// <summary>
    /// The generated code maps 0 to 4 onto add, subtract, multiply, divide and power, so these
    /// members must keep this order.
    /// </summary>
    public enum OperationType
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Power
    }

    [SortableList("Condition", PropertyChangedType.Dynamic, true)]
    public ConditionType Condition { get; set; } = 0;

    [RangeSliderControl(0f, 1f, false, "ConditionValue", PropertyChangedType.Dynamic)]
    public float ConditionValue { get; set; } = 0.0f;

    [RangeSliderControl(0f, 1f, false, "Value", PropertyChangedType.Dynamic)]
    public float Value { get; set; } = 0.0f;

    [SortableList("Operation", PropertyChangedType.Dynamic, true)]
    public OperationType Operation { get; set; } = 0;

    public override bool IsResultProcessor => true;

    public override string GetLogic()
    {
        return "";
    }

    public override string GetResultLogic(int resultIndex, int passIndex)
    {
        var value = GetFieldName("Value");
        var condition = GetFieldName("Condition");
        var conditionvalue = GetFieldName("ConditionValue");
        var operation = GetFieldName("Operation");
        // The value variable sits outside the inner braces, so the prefix keeps its name apart
        // from other generated declarations in the same scope.
        var varPrefix = GetVarPrefix("DistributionCode");

        // The condition reads only the red channel, but the operation changes all four; for
        // example, LessThan with ConditionValue 0.5, r 0.3 and Multiply by 0.5 gives r 0.15.
        return
            $$"""
              float {{varPrefix}}_operationValue = {{value}};
              {
              int operationIndex = 2 + {{resultIndex}};
              if ({{condition}} == 0 || ({{condition}} == 1 && noiseSampleRes[operationIndex].r < {{conditionvalue}}) || ({{condition}} == 2 && noiseSampleRes[operationIndex].r > {{conditionvalue}}))
              {
                  f16vec4 operationResult = noiseSampleRes[operationIndex];
                  float operationValue = {{varPrefix}}_operationValue;
                  if ({{operation}} == 0)
                      operationResult += operationValue;
                  else if ({{operation}} == 1)
                      operationResult -= operationValue;
                  else if ({{operation}} == 2)
                      operationResult *= operationValue;
                  else if ({{operation}} == 3)
                      operationResult /= operationValue;
                  else if ({{operation}} == 4)
                      operationResult = pow(operationResult, f16vec4(operationValue));
                  noiseSampleRes[operationIndex] = operationResult;
              }
              }
              """;
    }
}
