/*
 * Defines the network message type ids used by gameplay messages as short constants.
 */
namespace dradelin.Game.Networking
{
    public class GameMessage
    {
        /// <summary>
        /// Values count up from TriggerOn = 50: TriggerOff 51 through TriggerCancelAlarmMG 63 in
        /// the order listed, then SelectNetNode 64 and UnselectNetNode 65. Adding or moving a
        /// member renumbers everything after it.
        /// </summary>
        enum Type
        {
            // Triggers.
            TriggerOn = 50,
            TriggerOff,
            TriggerConnect,
            TriggerDisconnect,
            TriggerGrab,
            TriggerDrop,
            TriggerHack,
            TriggerForceHack,
            TriggerUnhack,
            TriggerOpen,
            TriggerClose,
            TriggerStopAlarm,
            TriggerAlarm,
            TriggerCancelAlarmMG,

            SelectNetNode,
            UnselectNetNode,

            /// <summary>
            /// Equals TriggerCancelAlarmMG, 63, so the two net-node ids, 64 and 65, lie above it.
            /// </summary>
            Highest = TriggerCancelAlarmMG
        }

        /// <summary>
        /// The public constants take their values from the enum order, not from the order of these
        /// lines; TriggerAlarm is 62 and TriggerStopAlarm 61.
        /// </summary>
        public const short TriggerOn = (short)Type.TriggerOn;
        public const short TriggerOff = (short)Type.TriggerOff;
        public const short TriggerConnect = (short)Type.TriggerConnect;
        public const short TriggerDisconnect = (short)Type.TriggerDisconnect;
        public const short TriggerGrab = (short)Type.TriggerGrab;
        public const short TriggerDrop = (short)Type.TriggerDrop;
        public const short TriggerHack = (short)Type.TriggerHack;
        public const short TriggerForceHack = (short)Type.TriggerForceHack;
        public const short TriggerUnhack = (short)Type.TriggerUnhack;
        public const short TriggerOpen = (short)Type.TriggerOpen;
        public const short TriggerClose = (short)Type.TriggerClose;
        public const short TriggerAlarm = (short)Type.TriggerAlarm;
        public const short TriggerStopAlarm = (short)Type.TriggerStopAlarm;
        public const short TriggerCancelAlarmMG = (short)Type.TriggerCancelAlarmMG;

        public const short SelectNetNode = (short)Type.SelectNetNode;
        public const short UnselectNetNode = (short)Type.UnselectNetNode;
        public const short Highest = (short)Type.Highest;
    }
}
