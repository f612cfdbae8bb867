/*
 * Reads and writes arrays and sync lists through UNet's NetworkReader and NetworkWriter, all in
 * one wire layout: a ushort count followed by each element. Array writers send a count of 0 for a
 * null array, and array readers return an empty array for a count of 0, so a null array arrives as
 * an empty one. Int arrays go through packed unsigned 32-bit values, cast to and from uint. Each
 * struct reader clears the target list and rebuilds it from the list's own DeserializeItem,
 * mirroring the writer's SerializeItem calls, so paired read and write methods must consume the
 * same bytes in the same order.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;
namespace Unity
{
    [StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        public static UnityEngine.Vector3[] _ReadArrayVector3_None(UnityEngine.Networking.NetworkReader reader)
        {
            // The count is a ushort on the wire, so at most 65535 elements; it is widened to int
            // only for the loop.
            int count =  reader.ReadUInt16();

            if (count != 0)
            {
                UnityEngine.Vector3[] result =  new UnityEngine.Vector3[count];

                for (int i = 0; (i < count); i += 1)
                {
                    result[i] =  reader.ReadVector3();
                }

                return result;
            }

            // A zero count, which is also what a null array was written as, yields an empty array,
            // never null.
            return new UnityEngine.Vector3[0];
        }

        public static void _WriteArrayVector3_None(UnityEngine.Networking.NetworkWriter writer, UnityEngine.Vector3[] value)
        {
            if (value == null)
            {
                writer.Write(((ushort)(0)));
                return;
            }

            ushort count =  ((ushort)(value.Length));
            writer.Write(count);

            for (ushort i = 0; (i < value.Length); i += 1)
            {
                writer.Write(value[i]);
            }

            return;
        }

        /// <summary>
        /// Produces the same bytes as _WriteArrayVector3_None, so _ReadArrayVector3_None can read
        /// what this writes.
        /// </summary>
        public static void WriteVector3Array(UnityEngine.Networking.NetworkWriter writer, UnityEngine.Vector3[] value)
        {
            if (value == null)
            {
                writer.Write(((ushort)(0)));
                return;
            }

            ushort count =  ((ushort)(value.Length));
            writer.Write(count);

            for (ushort i = 0; (i < value.Length); i += 1)
            {
                writer.Write(value[i]);
            }

            return;
        }

        public static void _ReadStructNoiseVolumeSyncList_NoiseVolumePool(UnityEngine.Networking.NetworkReader reader, dradelin.Engine.Actors.Sense.NoiseVolumePool.NoiseVolumeSyncList instance)
        {
            // Clears the existing list, then appends the received items.
            ushort count =  reader.ReadUInt16();
            instance.Clear();

            for (ushort i = 0; (i < count); i += 1)
            {
                // Each item's byte layout is defined by NoiseVolumeSyncList's DeserializeItem, not
                // here; items are added in the order they were written.
                instance.AddInternal(instance.DeserializeItem(reader));
            }

            return;
        }

        public static void _WriteStructNoiseVolumeSyncList_NoiseVolumePool(UnityEngine.Networking.NetworkWriter writer, dradelin.Engine.Actors.Sense.NoiseVolumePool.NoiseVolumeSyncList value)
        {
            ushort count =  value.Count;
            writer.Write(count);

            for (ushort i = 0; (i < count); i += 1)
            {
                // Items are fetched by index with GetItem and written with SerializeItem, in the
                // same order the reader rebuilds them.
                value.SerializeItem(writer, value.GetItem(i));
            }

            return;
        }

        /// <summary>
        /// Writes nothing to the stream; its paired reader likewise consumes nothing and returns a
        /// new empty list.
        /// </summary>
        public static void _WriteActorSyncList_Trigger(UnityEngine.Networking.NetworkWriter writer, dradelin.Engine.Objects.Trigger.ActorSyncList value)
        {
        }

        public static dradelin.Engine.Objects.Trigger.ActorSyncList _ReadActorSyncList_Trigger(UnityEngine.Networking.NetworkReader reader)
        {
            dradelin.Engine.Objects.Trigger.ActorSyncList list = new dradelin.Engine.Objects.Trigger.ActorSyncList();
            return list;
        }

        /// <summary>
        /// Same count-then-items layout as the NoiseVolumeSyncList pair; the list is emptied first,
        /// so entries absent from the stream do not remain after the read.
        /// </summary>
        public static void _ReadStructActorSyncList_Trigger(UnityEngine.Networking.NetworkReader reader, dradelin.Engine.Objects.Trigger.ActorSyncList instance)
        {
            ushort count =  reader.ReadUInt16();
            instance.Clear();

            for (ushort i = 0; (i < count); i += 1)
            {
                instance.AddInternal(instance.DeserializeItem(reader));
            }

            return;
        }

        public static void _WriteStructActorSyncList_Trigger(UnityEngine.Networking.NetworkWriter writer, dradelin.Engine.Objects.Trigger.ActorSyncList value)
        {
            ushort count =  value.Count;
            writer.Write(count);

            for (ushort i = 0; (i < count); i += 1)
            {
                value.SerializeItem(writer, value.GetItem(i));
            }

            return;
        }

        public static int[] _ReadArrayInt32_None(UnityEngine.Networking.NetworkReader reader)
        {
            int count =  reader.ReadUInt16();

            if (count != 0)
            {
                int[] result =  new int[count];

                for (int i = 0; (i < count); i += 1)
                {
                    // Values are read packed and cast back to int, so negatives round-trip by bit
                    // pattern: -1 is written as 4294967295 and read back as -1.
                    result[i] =  (int)reader.ReadPackedUInt32();
                }

                return result;
            }

            return new int[0];
        }

        public static void _WriteArrayInt32_None(UnityEngine.Networking.NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write(((ushort)(0)));
                return;
            }

            ushort count =  ((ushort)(value.Length));
            writer.Write(count);

            for (ushort i = 0; (i < value.Length); i += 1)
            {
                // Casting to uint keeps the bit pattern; negative ints become large unsigned
                // values and so take more bytes in the packed form.
                writer.WritePackedUInt32((uint)value[i]);
            }

            return;
        }
    }
}
