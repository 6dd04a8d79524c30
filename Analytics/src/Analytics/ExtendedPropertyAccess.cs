/*
 * Reads named values from the phone's device and user extended-property stores and turns each
 * value found into a NameValuePair whose Value is text; both lookups share one conversion, so
 * callers get the same text format from either store.
 */
using Microsoft.Phone.Info;
using System;

namespace Analytics {
    class ExtendedPropertyAccess {
        protected internal ExtendedPropertyAccess(UIntPtr dummy) {
        }

        /// <summary>
        /// Returns false with a null entry when the device store has no value under this name,
        /// otherwise true with the entry built by CreatePropertyEntry.
        /// </summary>
        public static bool TryGetDeviceProperty(string name, out NameValuePair entry) {
            var propertyValue = default(object);
            if (DeviceExtendedProperties.TryGetValue(name, out propertyValue)) {
                entry = CreatePropertyEntry(name, propertyValue);
                return true;
            } else {
                entry = null;
                return false;
            }
        }

        public static bool TryGetUserProperty(string name, out NameValuePair entry) {
            var propertyValue = default(object);
            if (UserExtendedProperties.TryGetValue(name, out propertyValue)) {
                entry = CreatePropertyEntry(name, propertyValue);
                return true;
            } else {
                entry = null;
                return false;
            }
        }

        public static NameValuePair CreatePropertyEntry(string name, object value) {
            string text = null;

            if (value == null) {
                text = "";
            } else {
                // Only a value whose exact type is byte[] is Base64-encoded, so bytes {1,2,3}
                // become "AQID"; null becomes "" and any other value goes through
                // Convert.ToString, so 42 becomes "42".
                if (value.GetType() == typeof(byte[])) {
                    text = Convert.ToBase64String((byte[])value);
                } else {
                    text = Convert.ToString(value);
                }
            }

            NameValuePair entry = new NameValuePair();
            entry.Name = name;
            entry.Value = text;

            return entry;
        }
    }

}
