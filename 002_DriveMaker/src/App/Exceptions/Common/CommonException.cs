/*
 * A serializable exception type derived from BaseException, whose constructors each forward their
 * arguments to the matching base constructor.
 */
using System.Runtime.Serialization;

namespace App.Exceptions.Common {
    [System.Serializable]
    public class CommonException : BaseException {
        public CommonException() {
        }

        public CommonException(string message) : base(message) {
        }

        public CommonException(string message, System.Exception e) : base(message, e) {
        }

        /// <summary>
        /// Deserialization constructor, used to rebuild the exception from serialized data.
        /// </summary>
        protected CommonException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
