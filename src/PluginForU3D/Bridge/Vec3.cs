/*
 * Wraps a three-float structure with sequential layout, so a position can be marshaled into the
 * bridge buffers as 12 bytes in x, y, z order.
 */
using UnityEngine;

using System.Runtime.InteropServices;

namespace Telnenex.SailCraft.PluginForU3D.Bridge
{
    public class Vec3
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SVec3
        {
            public float x;
            public float y;
            public float z;
        };

        private SVec3 m_data;
        public SVec3 data { get { return m_data; } set { m_data = value; } }


        public float x
        {
            // These setters change m_data directly, which works because it is a field; assigning
            // through the data property would only change a copy.
            set { m_data.x = value; }
            get { return m_data.x; }
        }

        public float y
        {
            set { m_data.y = value; }
            get { return m_data.y; }
        }

        public float z
        {
            set { m_data.z = value; }
            get { return m_data.z; }
        }

    }



}
