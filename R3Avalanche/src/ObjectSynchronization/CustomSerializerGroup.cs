/*
 * Holds an ordered list of serializer engines that share this group, and routes every top-level
 * and nested serialization through them. Writing tries each engine in registration order until one
 * accepts the type, and otherwise falls back to the primitives serializer's unhandled-type path.
 * Reading picks the engine whose HeaderMarker matches, either at the current offset in the data or
 * in a header supplied by a caller that already knows the type. The constructor registers three
 * built-in serializers first, so a serializer registered later is tried only for types none of
 * them accepts.
 */
using System;
using R3.Avalanche.Utils;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace ObjectSynchronization
{
    public class CustomSerializerGroup
    {
        /// <summary>
        /// Order matters: the first engine that accepts a type wins.
        /// </summary>
        private List<CustomSerializerEngine> customSerializerEngines = new List<CustomSerializerEngine>();
        private PrimitivesCustomSerializer primitivesSerializer;

        public CustomSerializerGroup()
        {
            // Kept in a field because ToByteArray's fallback calls it directly.
            primitivesSerializer = new PrimitivesCustomSerializer();

            RegisterCustomSerializer(new SyncGenericCustomSerializer ());
            RegisterCustomSerializer(primitivesSerializer);
            RegisterCustomSerializer(new SyncCustomSerializer ());
        }

        public void RegisterCustomSerializer(ISharedObjectCustomSerializer customSerializer)
        {
            if (customSerializer != null)
            {
                // The engine's constructor initialises the serializer with this group, so nested
                // values can route back here.
                customSerializerEngines.Add (new CustomSerializerEngine (customSerializer, this));
            }
        }

        /// <summary>
        /// Always writes a header, so FromByteArray(byte[]) can find the engine from the data
        /// alone.
        /// </summary>
        public byte[] ToByteArray(object obj)
        {
            return ToByteArray (null, obj, true);
        }

        internal byte[] ToByteArray(Type objectType, object obj, bool outputHeader)
        {
            if (objectType == null && obj == null)
            {
                return null;
            }

            byte[] result;
            foreach (var engine in customSerializerEngines)
            {
                if (engine.ToByteArray(objectType, obj, out result, outputHeader))
                {
                    return result;
                }
            }

            // No engine claimed the type, so the primitives serializer encodes it through its
            // unhandled-type path.
            primitivesSerializer.SerializeUnhandledType(objectType, obj, out result, outputHeader);
            return result;
        }

        public object FromByteArray(byte[] binValue)
        {
            // Null or empty data decodes to null rather than throwing.
            if (binValue == null || binValue.Length == 0)
            {
                return null;
            }
            int offset = 0;
            return FromByteArray(binValue, null, null, null, ref offset);
        }

        internal object FromByteArray(byte[] binValue, byte[] headers, UInt16? symbolType, UInt16? fromVersion, ref int offset)
        {
            if (binValue == null)
            {
                return null;
            }

            object result;
            // Headers and a symbol supplied by a caller that knows the type select the engine by
            // comparing headers at position 0; binValue then holds no header to skip.
            if (headers != null && symbolType != null)
            {
                foreach (var engine in customSerializerEngines)
                {
                    if (SerializeUtilsRawElement.IsBytesPatternFound(headers, engine.HeaderMarker, 0))
                    {
                        engine.FromByteArray(binValue, out result, symbolType, fromVersion, ref offset);
                        return result;
                    }
                }

                throw new ArgumentException("This serializer suppose to be able to handle this serialization.");
            }
            else
            {
                foreach (var engine in customSerializerEngines)
                {
                    // Without supplied headers, each engine's marker is compared at the current
                    // offset. An engine whose marker matches but whose FromByteArray returns false
                    // lets the search go on.
                    if (SerializeUtilsRawElement.IsBytesPatternFound(binValue, engine.HeaderMarker, offset))
                    {
                        if (engine.FromByteArray(binValue, out result, null, null, ref offset))
                        {
                            return result;
                        }
                    }
                }

                throw new ArgumentException("Error performing custom deserialization.");
            }
        }

        internal void GetHandlerForType(Type targetType, out Byte[] headerMarker, out UInt16 symbolType, out UInt16 latestVersion)
        {
            for (int i = 0; i < customSerializerEngines.Count; i++)
            {
                var engine = customSerializerEngines[i];
                if (engine.GetHandlerForType(targetType, out symbolType, out latestVersion))
                {
                    headerMarker = engine.HeaderMarker;
                    return;
                }
            }

            // Types that no engine registers fall back to the primitives header with symbol 0 and
            // version 0.
            headerMarker = PrimitivesCustomSerializer.OBNOTIX_PRIMITIVES_HEADER;
            symbolType = 0;
            latestVersion = 0;
        }

        public Type GetTypeForSymbol(byte[] headers, UInt16 symbol)
        {
            foreach (var engine in customSerializerEngines)
            {
                if (SerializeUtilsRawElement.IsBytesPatternFound(headers, engine.HeaderMarker, 0))
                {
                    return engine.GetTypeForSymbol(symbol);
                }
            }

            throw new ArgumentException ("Unknown type for the given symbol");
        }

    }

    public class UnhandledCustomSerializationClass
    {
        public UnhandledCustomSerializationClass()
        { }
    }
}
