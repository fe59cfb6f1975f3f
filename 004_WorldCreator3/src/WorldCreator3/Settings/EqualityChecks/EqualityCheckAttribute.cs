/*
 * Passes a value only when object.Equals says it equals the expected value. Null equals null, and
 * boxed types must match, so int 1 against long 1 fails.
 */
using WorldCreator3.Settings.Checks;

namespace WorldCreator3.Settings.EqualityChecks
{
    internal class EqualityCheckAttribute : PropertyCheckAttribute
    {
        private readonly object expectedValue;

        public EqualityCheckAttribute(string checkName, object expectedValue) : base(checkName)
        {
            this.expectedValue = expectedValue;
        }

        public override bool Check(object value)
        {
            return object.Equals(value, expectedValue);
        }
    }
}
