/*
 * Declares a parameterless marker attribute, with no members, that only classes can carry.
 */
using System;

namespace SharedLib.Dispatcher
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MessagePackSerializeAttribute : Attribute 
    {
        public MessagePackSerializeAttribute() : base() 
        {
        }
    }
}
