/*
 * Holds one shared, reference-counted flag for turning validation off.
 */
using Base.Utils;

namespace Base.Core {
    public static class ValidationHelper {
        public static RefCountedBool DisableValidation = new RefCountedBool();
    }
}
