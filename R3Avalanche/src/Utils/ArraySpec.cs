/*
 * Turns an array rank and a bound flag into a System.Type via MakeArrayType, and into its bracket
 * text, so both methods describe the same shape.
 */
using System;
using System.Linq.Expressions;

namespace R3.Avalanche.Utils {
    internal class ArraySpec {
        private int dimensions;
        private bool bound;

        internal ArraySpec(int dimensions, bool bound) {
            this.dimensions = dimensions;
            this.bound = bound;
        }

        /// <summary>
        /// With bound set, MakeArrayType(1) gives the rank-1 general array type written T[*], not
        /// the vector T[]; otherwise rank 1 gives T[] and rank 3 gives T[,,].
        /// </summary>
        internal Type Resolve(Type type) {
            if (bound)
                return type.MakeArrayType(1);

            if (dimensions == 1)
                return type.MakeArrayType();

            return type.MakeArrayType(dimensions);
        }

        public override string ToString() {
            if (bound)
                return "[*]";

            string specifier = "[";

            // Adds one comma per extra dimension, so rank 3 yields "[,,]".
            for (int i = 1; i < dimensions; i++)
                specifier += ",";

            return specifier + "]";
        }
    }
}
