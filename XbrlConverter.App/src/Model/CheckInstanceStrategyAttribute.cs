/*
 * Declares a marker attribute with no data that can be applied only to classes.
 */
using System;


namespace XbrlConverter.Model
{
    [System.AttributeUsage(AttributeTargets.Class)]
    public class CheckInstanceStrategyAttribute : Attribute
    { 
        public CheckInstanceStrategyAttribute ()
        {
        }

    }
}
