using System;

namespace Bioverse {
    /// <summary>
    /// Attribute which helps indicate that serialization 
    /// of a class's property is to be ignored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property |
                    AttributeTargets.Field)]
    public class Unserializable : Attribute {
        /// <summary>
        /// A marker attribute with no data; its effect depends entirely on code that looks for it.
        /// </summary>
        public Unserializable() {
        }
    }
}
