/*
 * Relays physics trigger callbacks from this object's collider to an assigned ActorNetView, and
 * ties this component's enabled state to whether a sensor is assigned. Enter and stay reach the
 * sensor only while its component is enabled, whereas exit is passed on whenever a sensor exists,
 * so an exit still arrives after the sensor was disabled.
 */
using UnityEngine;

using dradelin.Engine.Actors.Sense;

namespace dradelin.Game.Actors.Sense
{
    [AddComponentMenu("evlaVex/Actors/Sense/NetViewVolume")]
    public class NetViewVolume : MonoBehaviour, ISenseVolume
    {
        // == PUBLIC MEMBERS ==
        public ActorNetView sensor;


        // === PROPERTIES ===
        public dradelin.Engine.Actors.IActorSense Sensor
        {
            get { return sensor; }
            set
            {
                // Explicit cast: an IActorSense that is not an ActorNetView throws
                // InvalidCastException here, while null passes through and switches this component
                // off.
                sensor = (ActorNetView)value;

                if ( sensor == null )
                {
                    enabled = false;
                    return;
                }

                enabled = true;
            }
        }

        // === METHODS ===
        public void OnTriggerEnter( Collider other )
        {
            if ( sensor && sensor.enabled )
            {
                sensor.HandleTriggerEnter( other );
            }
        }

        public void OnTriggerStay( Collider other )
        {
            if ( sensor && sensor.enabled )
            {
                sensor.HandleTriggerStay( other );
            }
        }

        public void OnTriggerExit( Collider other )
        {
            if ( sensor )
            {
                sensor.HandleTriggerExit( other );
            }
        }
    }
}
