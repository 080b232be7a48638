using UnityEngine;

/// <summary>
/// Interface for objects that can be tapped.
/// </summary>
public interface ITappable
{
	/// <summary>
	/// TouchEvent is a struct, so each call gets its own copy.
	/// </summary>
	bool OnTapped(TouchEvent evt);
}

/// <summary>
/// Interface for objects that handle the stages of a finger touch.
/// </summary>
public interface ITouchHandler
{
	/// <summary>
	/// Only the begin stage returns a bool; move, end and cancel return nothing.
	/// </summary>
	bool FingerBegin(TouchEvent evt);

	void FingerMove(TouchEvent evt);

	void FingerEnd(TouchEvent evt);

	void FingerCancel(TouchEvent evt);

	GameObject Owner {
		get;
	}
}

/// <summary>
/// Interface to receive touch events.
/// </summary>
public interface ITouchable
{
	/// <summary>
	/// Raises the touch began event.
	/// </summary>
	bool OnTouchBegan(TouchEvent evt);

	/// <summary>
	/// Raises the touch moved event.
	/// </summary>
	void OnTouchMoved(TouchEvent evt);

	/// <summary>
	/// Raises the touch ended event.
	/// </summary>
	void OnTouchEnded(TouchEvent evt);
}
