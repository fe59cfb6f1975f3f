/*
 * Base for attributes that test a property's value. Each carries a check name, and subclasses
 * decide in Check whether a value passes. Several checks may stack on one property.
 */
using System;

namespace WorldCreator3.Settings.Checks
{
    [AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    internal abstract class PropertyCheckAttribute : Attribute
    {
        public readonly string checkName;

        public abstract bool Check(object value);

        public PropertyCheckAttribute(string checkName)
        {
            this.checkName = checkName;
        }
    }
}
