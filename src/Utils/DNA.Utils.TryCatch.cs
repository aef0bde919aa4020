/*
 * Runs an action and discards any exception it throws.
 */
using System;

namespace DNA.Utils {
    public static class TryCatch {
        public static void Try(Action a) {
            try { a(); } catch (Exception) {
            }
        }
    }
}
