/*
 * Contract for handling an integer message with an untyped parameter, returning a bool.
 */
using UnityEngine;

namespace TelraTia
{
    public interface IMessageHandler
    {
        bool HandleMessage( int msg, object param );
    }
}
