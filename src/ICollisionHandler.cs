/*
 * Sets out what an object needs in order to take part in 2D collision handling. Each handler
 * reports its collider type, its Collider2D and the GameObject that owns it. It then receives
 * enter, stay and exit calls for both collisions and triggers, with the other party passed in as
 * another handler. Every one of these events comes in a plain form and a NoDamage form with the
 * same parameters.
 */
using UnityEngine;

public interface ICollisionHandler
{
    // Type used in collision stuff
    CollisionMediator.eColliderType ColliderType();

    // Our access to our collider for collision purposes
    Collider2D Collider();

    // The game object owning this handler
    GameObject GameObject();

    //==========
    // Collision2D

    void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo);
    void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo);

    void DoCollisionStay(ICollisionHandler other, Collision2D collisionInfo);
    void DoCollisionStayNoDamage(ICollisionHandler other, Collision2D collisionInfo);

    void DoCollisionExit(ICollisionHandler other, Collision2D collisionInfo);
    void DoCollisionExitNoDamage(ICollisionHandler other, Collision2D collisionInfo);

    //==========
    // Trigger2D

    void DoTriggerEnter(ICollisionHandler other);
    void DoTriggerEnterNoDamage(ICollisionHandler other);

    void DoTriggerStay(ICollisionHandler other);
    void DoTriggerStayNoDamage(ICollisionHandler other);

    void DoTriggerExit(ICollisionHandler other);
    void DoTriggerExitNoDamage(ICollisionHandler other);
}
