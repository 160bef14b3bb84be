/*
 * Converts arrays of market data to bytes and back. Pack and UnPack choose a path by element type.
 * RTTick and Bar arrays are handled as raw struct memory through IxteTo.DataFeeds.Packer, and
 * MarketViewData goes through its MarketViewDataRaw POD. Every other type uses BinaryFormatter,
 * and on unpacking ExpectedTypeBinder limits it to the requested array type and the types
 * reachable through its fields. DOMData arrays have their own protobuf-net pair of methods, and
 * bytes can only be read back by the path matching the same T.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using IxteTo.DataFeeds;
using StingrayTradingPlatformPluginConfigDtoInterface;
using Trace = System.Diagnostics.Trace;
using ProtoBuf;

namespace LMAX.Common
{
    public static class Packer
    {
        /// <summary>
        /// Pins the array and passes its address, the element size and the element count to
        /// _Some2Bytes.
        /// </summary>
        public static unsafe byte[] PackUnsafeTick(params RTTick[] _ticks)
        {
            fixed (RTTick* dst = _ticks)
            {
                var ret = IxteTo.DataFeeds.Packer._Some2Bytes((Byte*)dst, sizeof(RTTick), _ticks.Length);
                return ret;
            }
        }

        public static unsafe byte[] PackUnsafeBar(params Bar[] _bars)
        {
            fixed (Bar* dst = _bars)
            {
                return IxteTo.DataFeeds.Packer._Some2Bytes((Byte*)dst, sizeof(Bar), _bars.Length);
            }
        }

        public static unsafe byte[] PackUnsafeMVD(params MarketViewData[] _data)
        {
            // Sizes the buffer for exactly one MarketViewDataRaw per item, then writes each item's
            // POD into consecutive slots.
            byte[] ret = new byte[_data.Length*sizeof (MarketViewDataRaw)];
            fixed (byte* to = ret)
            {
                MarketViewDataRaw* to_ptr = (MarketViewDataRaw*) to;
                for (int i = 0; i < _data.Length; i++)
                {
                    to_ptr[i] = _data[i].POD;
                }
            }
            return ret;
        }

        public static unsafe MarketViewData[] UnPackUnsafeMVD(Byte[] _data)
        {
            // The byte length must be a whole multiple of the struct size. If the size were 40,
            // then 120 bytes would give 3 items, while 130 bytes would also give 3 and fail the
            // assert.
            int cnt = _data.Length / sizeof(MarketViewDataRaw);
            Trace.Assert(cnt * sizeof(MarketViewDataRaw) == _data.Length);
            var ret = new MarketViewData[cnt];
            fixed (Byte* src = _data)
            {
                MarketViewDataRaw* src_ptr = (MarketViewDataRaw*)src;
                for (int i = 0; i < cnt; i++)
                {
                    ret[i] = new MarketViewData(src_ptr[i]);
                }
            }
            return ret;
        }

        public static unsafe RTTick[] UnPackUnsafeTick(byte[] _data)
        {
            // get count PODs in _data
            int cnt = _data.Length / sizeof (RTTick);
            Trace.Assert(cnt * sizeof(RTTick) == _data.Length);

            var ret = new RTTick[cnt];
            fixed(RTTick* dst = ret)
            {
                IxteTo.DataFeeds.Packer.memcpy(_data, (byte*)dst);
            }
            return ret;
        }

        public static unsafe Bar[] UnPackUnsafeBar(byte[] _data)
        {
            // get count PODs in _data
            int cnt = _data.Length / sizeof(Bar);
            Trace.Assert(cnt * sizeof(Bar) == _data.Length);

            var ret = new Bar[cnt];
            fixed (Bar* dst = ret)
            {
                IxteTo.DataFeeds.Packer.memcpy(_data, (byte*)dst);
            }
            return ret;
        }

        /// <summary>
        /// The element type is tested at run time. When a branch matches, the `as` cast succeeds
        /// because T is exactly that type.
        /// </summary>
        public static byte[] Pack<T>(this T[] _items)
        {
            if (typeof (T).Equals(typeof (RTTick)))
            {
                return PackUnsafeTick(_items as RTTick[]);
            }

            if (typeof (T).Equals(typeof (Bar)))
            {
                return PackUnsafeBar(_items as Bar[]);
            }

            if (typeof (T).Equals(typeof (MarketViewData)))
            {
                return PackUnsafeMVD(_items as MarketViewData[]);    
            }
            
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, _items);
                return ms.GetBuffer();
            }
        }

        public static T[] UnPack<T>(byte[] _data)
        {
            // A null buffer yields an empty array rather than an exception.
            if (null == _data) return new T[0];
            // NOTE: it is mandatory
            if (typeof (T).Equals(typeof (RTTick)))
            {
                return UnPackUnsafeTick(_data) as T[];
            }

            if (typeof (T).Equals(typeof (Bar)))
            {
                return UnPackUnsafeBar(_data) as T[];
            }

            if (typeof (T).Equals(typeof (MarketViewData)))
            {
                return UnPackUnsafeMVD(_data)  as T[];    
            }

            // NOTE: below code is only for unknown POCO
            using (MemoryStream ms = new MemoryStream(_data))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // Restricts which types the stream may name, so deserialization fails on any type
                // not reachable from T[].
                bf.Binder = new ExpectedTypeBinder(typeof(T[]));
                return (T[]) bf.Deserialize(ms);
            }
        }

        public static byte[] PackDOM(params DOMData[] _items)
        {
            
            using (MemoryStream ms = new MemoryStream())
            {
                // Uses protobuf-net's Serializer. ToArray returns exactly the bytes written.
                Serializer.Serialize(ms, _items);
                return ms.ToArray();
            }
        }

        public static DOMData[] UnPackDOM(byte[] _data)
        {
            
            using (MemoryStream ms = new MemoryStream(_data))
            {
                return Serializer.Deserialize<DOMData[]>(ms);
            }
        }

        private sealed class ExpectedTypeBinder : SerializationBinder
        {
            private readonly HashSet<Type> _allowed = new HashSet<Type>();

            public ExpectedTypeBinder(Type _root)
            {
                Add(_root);
            }

            /// <summary>
            /// Recursively collects the root, element types, generic arguments and every
            /// serializable instance field type along the base-class chain. HashSet.Add returning
            /// false stops the walk on types already seen, which also ends cycles.
            /// </summary>
            private void Add(Type _t)
            {
                if (_t == null || !_allowed.Add(_t)) return;
                if (_t.HasElementType) Add(_t.GetElementType());
                if (_t.IsGenericType)
                    foreach (var a in _t.GetGenericArguments()) Add(a);
                for (var b = _t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized) Add(f.FieldType);
            }

            /// <summary>
            /// Matches on FullName only, ignoring the assembly name. Any other name throws, which
            /// aborts Deserialize.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (var t in _allowed)
                    if (t.FullName == typeName) return t;
                throw new SerializationException("Unexpected type in stream: " + typeName);
            }
        }
    }
}
