/*
 * Passes a value only when object.Equals says it differs from the compared value. Null against
 * null fails, and boxed int 1 against long 1 passes because the types differ.
 */
using WorldCreator3.Settings.Checks;

namespace WorldCreator3.Settings.InequalityChecks
{
    internal class InequalityCheckAttribute : PropertyCheckAttribute
    {
        private readonly object comparedValue;

        public InequalityCheckAttribute(string checkName, object comparedValue) : base(checkName)
        {
            this.comparedValue = comparedValue;
        }

        public override bool Check(object value)
        {
            return !object.Equals(value, comparedValue);
        }
    }
}
