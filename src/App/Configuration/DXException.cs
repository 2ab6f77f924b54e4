/*
 * Declares a labelled object, a generic subclass whose constructor stores its argument as the
 * label, and an exception only subclasses can construct.
 */
using System;

namespace App.Configuration {
    public class NamedObject {
        public string Label;
    }

    public class TypedNamedObject<A> : NamedObject {
        public TypedNamedObject(string message) {
            this.Label = message;
        }
    }

    public class DecalException : Exception {
        protected DecalException(string message) : base(message) { }
        protected DecalException(string message, Exception e) : base(message, e) { }
    }
}
