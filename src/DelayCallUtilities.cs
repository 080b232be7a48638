/*
 * Cancels a delayed call by ID, then sets the ID to -1 so repeat calls do nothing.
 */
using UnityEngine;

public static class DelayCallUtilities
{
	public static void SafeCancel( ref int callID )
	{
		if( callID > -1 )
		{
			DelayCall.CancelWithID( callID );
			callID = -1;
		}
	}
}
