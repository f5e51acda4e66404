/*
 * Holds two unmanaged buffers shared with the native PluginForU3D library, used as the first and
 * second parameters of plugin messages. The single instance allocates both buffers and passes
 * their addresses to the plugin. Every resize reallocates both, keeps the overlapping contents and
 * reports the new addresses again. ReadFrom* methods copy objects, strings or bytes into a buffer,
 * and WriteTo* methods build managed values from it; the multi-object and byte writers grow the
 * buffers as needed. Each second-buffer method mirrors its first-buffer counterpart.
 */
using UnityEngine;

using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using Object = System.Object;

namespace Telnenex.SailCraft.PluginForU3D.Bridge
{
    public class BridgeMemory
    {
        // static part
        [DllImport("PluginForU3D", EntryPoint = "BridgeMemoryFromUnity")]
        public static extern void BridgeMemoryFromUnity(IntPtr first, IntPtr second);

        /// <summary>
        /// This is set by the first GetInstance call and is not reassigned afterwards in this
        /// class.
        /// </summary>
        static BridgeMemory instance = null;


        private IntPtr m_pFirstParam = IntPtr.Zero;
        private IntPtr m_pSecondParam = IntPtr.Zero;
        /// <summary>
        /// Size in bytes of each buffer, starting at 1 MiB. Both buffers are always allocated with
        /// this same size.
        /// </summary>
        private Int32 m_nMemSize = 1048576;

        private bool m_bCopyed_FirstParam = false;
        private bool m_bCopyed_SecondParam = false;

        private System.Type m_typeCurrentFirstParam = null;
        private System.Type m_typeCurrentSecondParam = null;
        // init part
        private BridgeMemory()
        {
            m_pFirstParam = Marshal.AllocHGlobal(m_nMemSize);
            m_pSecondParam = Marshal.AllocHGlobal(m_nMemSize);

            // Passes the fresh addresses to the plugin so that both sides work on the same memory.
            BridgeMemoryFromUnity(m_pFirstParam, m_pSecondParam);
        }

        public IntPtr firstParam
        {
            get
            {
                return m_pFirstParam;
            }
        }

        public IntPtr secondParam
        {
            get
            {
                return m_pSecondParam;
            }
        }

        public Int32 memSize
        {
            get
            {
                return m_nMemSize;
            }
            set
            {
                if (value > 0)
                {
                    // Only the overlap is kept: growing from 1 MiB to 2 MiB copies 1 MiB, and
                    // shrinking to 512 KiB copies 512 KiB and drops the rest. Values of 0 or below
                    // leave everything unchanged.
                    Int32 minSize = (m_nMemSize < value ? m_nMemSize : value);
                    IntPtr pNewFirst = Marshal.AllocHGlobal(value);
                    IntPtr pNewSecond = Marshal.AllocHGlobal(value);

                    // The copy goes through a managed array because Marshal.Copy only moves data
                    // between managed arrays and unmanaged memory. One array of minSize serves
                    // both buffers in turn.
                    byte[] buf = new byte[minSize];
                    if ((m_pFirstParam != IntPtr.Zero))
                    {
                        Marshal.Copy(m_pFirstParam, buf, 0, minSize);
                        Marshal.Copy(buf, 0, pNewFirst, minSize);
                        Marshal.FreeHGlobal(m_pFirstParam);
                    }
                    if ((m_pSecondParam != IntPtr.Zero))
                    {
                        Marshal.Copy(m_pSecondParam, buf, 0, minSize);
                        Marshal.Copy(buf, 0, pNewSecond, minSize);
                        Marshal.FreeHGlobal(m_pSecondParam);
                    }

                    m_pFirstParam = pNewFirst;
                    m_pSecondParam = pNewSecond;

                    // The old blocks are already freed at this point, so the plugin has to be
                    // given the new addresses before it touches either buffer again.
                    BridgeMemoryFromUnity(m_pFirstParam, m_pSecondParam);
                    m_nMemSize = value;
                }
            }
        }


        // release part
        ~BridgeMemory()
        {
            // Frees both buffers when the instance is finalized.
            Marshal.FreeHGlobal(firstParam);
            Marshal.FreeHGlobal(secondParam);
        }


        //static part
        public static BridgeMemory GetInstance()
        {
            if (instance == null)
            {
                instance = new BridgeMemory();
            }

            return instance;
        }

        /// <summary>
        /// Walks the same sequence FirstParam_ReadFromObjects wrote, advancing by each object's
        /// marshaled size, so the offsets only line up if the objects and their order match.
        /// DestroyStructure releases what StructureToPtr allocated for reference fields such as
        /// strings.
        /// </summary>
        public void FirstPraram_ClearRefBuffers(IEnumerable enumerable)
        {
            var iter = enumerable.GetEnumerator();
            var ptr = firstParam;
            while (iter.MoveNext())
            {
                Marshal.DestroyStructure(ptr, iter.Current.GetType());
                ptr = (IntPtr)((Int64)ptr + Marshal.SizeOf(iter.Current));
            }
        }

        /// <summary>
        /// Packs objects back to back from offset 0. For example, three boxed Int32 values land at
        /// offsets 0, 4 and 8, filling 12 bytes.
        /// </summary>
        public bool FirstParam_ReadFromObjects(IEnumerable enumerable)
        {
            
            var iter = enumerable.GetEnumerator();
            var ptr = firstParam;
            Int32 writetedSize = 0;
            while (iter.MoveNext())
            {
                Int32 iterSize = Marshal.SizeOf(iter.Current);
                // When the next object would run past the end, both buffers double. ptr is then
                // rebuilt from the new address at the same offset, because the old block has been
                // freed.
                if ((writetedSize + iterSize) > memSize)
                {
                    memSize = memSize * 2;
                    ptr = (IntPtr)((Int64)firstParam + writetedSize);
                }
                // Passing false means nothing already stored at ptr is released before it is
                // overwritten.
                Marshal.StructureToPtr(iter.Current, ptr, false);
                ptr = (IntPtr)((Int64)ptr + iterSize);
                writetedSize += iterSize;
            }

            return true;
        }

        public void FirstParam_ClearRefBuffer(System.Object obj)
        {
            Marshal.DestroyStructure(firstParam, obj.GetType());
        }

        public bool FirstParam_ReadFromObject(System.Object obj)
        {
            // Writes one object at offset 0 without growing the buffer, so its marshaled size must
            // fit within memSize.
            Marshal.StructureToPtr(obj, firstParam, false);

            return true;
        }

        public bool FirstParam_ReadFromStringAnsi(string str)
        {
            // ASCII encoding turns every character outside 0–127 into '?'.
            // FirstParam_ReadFromBytes then adds the zero terminator.
            Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(str);

            return FirstParam_ReadFromBytes(0, bytes);
        }

        public bool FirstParam_ReadFromStringUni(string str)
        {
            // This writes UTF-16, which the matching reader expects.
            Byte[] bytes = System.Text.Encoding.Unicode.GetBytes(str + "\0");

            // The appended "\0" supplies a two-byte UTF-16 terminator. The single zero byte added
            // by FirstParam_ReadFromBytes would not end a UTF-16 string on its own.
            return FirstParam_ReadFromBytes(0, bytes);
        }

        /// <summary>
        /// The data is written at ofs in the buffer, and the terminator is written at ofs plus the
        /// length; the buffer doubles until both fit.
        /// </summary>
        public bool FirstParam_ReadFromBytes(int ofs, Byte[] bytes)
        {
            // Example: ofs 0 with 1048576 bytes needs 1048577, so a 1 MiB buffer becomes 2 MiB
            // before the copy.
            while ((ofs + bytes.Length + 1) > memSize)
            {
                memSize = memSize * 2;
            }
            Marshal.Copy(bytes, 0, (IntPtr)((Int64)firstParam + ofs), bytes.Length);
            Marshal.WriteByte(firstParam, ofs + bytes.Length, 0);
            return true;
        }

        public bool FirstParam_ReadFromByte(Byte val, int ofs)
        {
            // Writes without growing the buffer, so ofs must lie below memSize.
            Marshal.WriteByte(firstParam, ofs, val);
            return true;
        }


        public System.Object FirstParam_WriteToNewObject(System.Type objType)
        {
            // Reads one structure of objType starting at offset 0.
            return Marshal.PtrToStructure(firstParam, objType);
        }

        /// <summary>
        /// size is the stride supplied by the caller. With Vec3.SVec3 and size 12, a count of 3
        /// reads offsets 0, 12 and 24.
        /// </summary>
        public List<Object> FirstParam_WriteToNewObjects(System.Type objType, Int32 size, int count)
        {
            List<Object> olist = new List<Object>();

            IntPtr ptr = firstParam;
            for (var i = 0; i < count; i++)
            {
                olist.Add(Marshal.PtrToStructure(ptr, objType));
                ptr = (IntPtr)((Int64)ptr + size);
            }

            return olist;
        }

        public List<T> FirstParam_WriteToNewObjects<T>(int count)
        {
            // The stride is the marshaled size of T, so entries must be packed without gaps, as
            // FirstParam_ReadFromObjects does for values of T.
            Int32 size = Marshal.SizeOf(typeof(T));

            List<T> olist = new List<T>();

            IntPtr ptr = firstParam;
            for (var i = 0; i < count; i++)
            {
                olist.Add((T)Marshal.PtrToStructure(ptr, typeof(T)));
                ptr = (IntPtr)((Int64)ptr + size);
            }

            return olist;
        }

        public string FirstParam_WriteToStringAnsi()
        {
            // Reads bytes up to the first zero byte, which FirstParam_ReadFromStringAnsi always
            // writes.
            return Marshal.PtrToStringAnsi(firstParam);
        }

        public string FirstParam_WriteToStringUni()
        {
            // Reads UTF-16 code units up to the first two-byte zero.
            return Marshal.PtrToStringUni(firstParam);
        }

        public Byte[] FirstParam_WriteToBytes(int ofs, int len)
        {
            Byte[] bytes = new Byte[len];
            // The offset applies to the buffer, not to the destination array.
            Marshal.Copy((IntPtr)((Int64)firstParam + ofs), bytes, 0, len);
            return bytes;
        }

        public Byte FirstParam_WriteToByte(int ofs)
        {
            // There is no bounds check here, so ofs must lie below memSize.
            return Marshal.ReadByte(firstParam, ofs);
        }

        /// <summary>
        /// Second-buffer form of FirstPraram_ClearRefBuffers, with the same rule that objects and
        /// order must match the earlier write.
        /// </summary>
        public void SecondParam_ClearRefBuffers(IEnumerable enumerable)
        {
            var iter = enumerable.GetEnumerator();
            var ptr = secondParam;
            while (iter.MoveNext())
            {
                Marshal.DestroyStructure(ptr, iter.Current.GetType());
                ptr = (IntPtr)((Int64)ptr + Marshal.SizeOf(iter.Current));
            }
        }

        /// <summary>
        /// Uses the same packing and doubling as FirstParam_ReadFromObjects. A resize here also
        /// reallocates the first buffer, since both share memSize.
        /// </summary>
        public bool SecondParam_ReadFromObjects(IEnumerable enumerable)
        {

            var iter = enumerable.GetEnumerator();
            var ptr = secondParam;
            Int32 writetedSize = 0;
            while (iter.MoveNext())
            {
                Int32 iterSize = Marshal.SizeOf(iter.Current);
                if ((writetedSize + iterSize) > memSize)
                {
                    memSize = memSize * 2;
                    ptr = (IntPtr)((Int64)secondParam + writetedSize);
                }
                Marshal.StructureToPtr(iter.Current, ptr, false);
                ptr = (IntPtr)((Int64)ptr + iterSize);
                writetedSize += iterSize;
            }

            return true;
        }

        public void SecondParam_ClearRefBuffer(System.Object obj)
        {
            Marshal.DestroyStructure(secondParam, obj.GetType());
        }

        public bool SecondParam_ReadFromObject(System.Object obj)
        {
            Marshal.StructureToPtr(obj, secondParam, false);

            return true;
        }

        public bool SecondParam_ReadFromStringAnsi(string str)
        {
            Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(str);

            return SecondParam_ReadFromBytes(0, bytes);
        }

        public bool SecondParam_ReadFromStringUni(string str)
        {
            Byte[] bytes = System.Text.Encoding.Unicode.GetBytes(str + "\0");

            return SecondParam_ReadFromBytes(0, bytes);
        }

        /// <summary>
        /// The data plus one terminator byte, written starting at ofs, must fit within memSize, or
        /// the buffers keep doubling until they do.
        /// </summary>
        public bool SecondParam_ReadFromBytes(int ofs, Byte[] bytes)
        {
            while ((ofs + bytes.Length + 1) > memSize)
            {
                memSize = memSize * 2;
            }
            Marshal.Copy(bytes, 0, (IntPtr)((Int64)secondParam + ofs), bytes.Length);
            Marshal.WriteByte(secondParam, ofs + bytes.Length, 0);
            return true;
        }

        public bool SecondParam_ReadFromByte(Byte val, int ofs)
        {
            Marshal.WriteByte(secondParam, ofs, val);
            return true;
        }


        public System.Object SecondParam_WriteToNewObject(System.Type objType)
        {
            return Marshal.PtrToStructure(secondParam, objType);
        }

        /// <summary>
        /// Reads count structures at the caller-given stride, starting at offset 0 of the second
        /// buffer.
        /// </summary>
        public List<Object> SecondParam_WriteToNewObjects(System.Type objType, Int32 size, int count)
        {
            List<Object> olist = new List<Object>();

            IntPtr ptr = secondParam;
            for (var i = 0; i < count; i++)
            {
                olist.Add(Marshal.PtrToStructure(ptr, objType));
                ptr = (IntPtr)((Int64)ptr + size);
            }

            return olist;
        }

        public List<T> SecondParam_WriteToNewObjects<T>(int count)
        {
            Int32 size = Marshal.SizeOf(typeof(T));

            List<T> olist = new List<T>();

            IntPtr ptr = secondParam;
            for (var i = 0; i < count; i++)
            {
                olist.Add((T)Marshal.PtrToStructure(ptr, typeof(T)));
                ptr = (IntPtr)((Int64)ptr + size);
            }

            return olist;
        }

        public string SecondParam_WriteToStringAnsi()
        {
            return Marshal.PtrToStringAnsi(secondParam);
        }

        public string SecondParam_WriteToStringUni()
        {
            return Marshal.PtrToStringUni(secondParam);
        }

        public Byte[] SecondParam_WriteToBytes(int ofs, int len)
        {
            Byte[] bytes = new Byte[len];
            Marshal.Copy((IntPtr)((Int64)secondParam + ofs), bytes, 0, len);
            return bytes;
        }

        public Byte SecondParam_WriteToByte(int ofs)
        {
            return Marshal.ReadByte(secondParam, ofs);
        }

    }

    
}
