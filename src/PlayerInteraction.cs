/*
 * On an E press, gathers colliders within a sphere around an origin point and skips those under
 * the player's own hierarchy root. It then calls Interact on the closest usable IInteractable
 * found on a hit collider or its parents. Distance is measured to each collider's nearest surface
 * point, not its pivot. The origin is an optional transform or a point raised above the player,
 * and the editor gizmo uses the same origin.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// E-key interaction with objects inside a sphere around the player.
/// If several objects are close, the nearest one wins.
/// </summary>
[DisallowMultipleComponent]
public sealed class PlayerInteraction : MonoBehaviour
{
    [SerializeField]
    private Transform _interactionOrigin;

    [Header("Interaction")]
    [SerializeField]
    [Min(0f)]
    private float _interactionDistance = 2f;

    [SerializeField]
    [Min(0f)]
    private float _interactionOriginHeight = 0.9f;

    [SerializeField]
    private LayerMask _interactionLayers = ~0;

    /// <summary>
    /// The query fills at most this many slots. Colliders beyond 32 in the sphere are not returned
    /// and cannot be chosen.
    /// </summary>
    private const int MaxOverlapColliders = 32;
    private readonly Collider[] _overlapResults =
        new Collider[MaxOverlapColliders];

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard != null && keyboard.eKey.wasPressedThisFrame)
        {
            TryInteract();
        }
    }

    private void TryInteract()
    {
        Vector3 origin = _interactionOrigin != null
            ? _interactionOrigin.position
            : transform.position + Vector3.up * _interactionOriginHeight;

        int count = Physics.OverlapSphereNonAlloc(
            origin,
            _interactionDistance,
            _overlapResults,
            _interactionLayers,
            QueryTriggerInteraction.Collide);

        IInteractable nearestInteractable = null;
        // Starting at the radius squared keeps the comparison inclusive. With the default
        // distance, a point exactly 2 units away gives 4, which is not greater than 4, so it still
        // qualifies.
        float nearestDistanceSquared =
            _interactionDistance * _interactionDistance;

        for (int index = 0; index < count; index++)
        {
            Collider hitCollider = _overlapResults[index];
            // Clearing each slot after reading it stops the reused buffer from holding collider
            // references between presses.
            _overlapResults[index] = null;

            if (hitCollider == null
                || hitCollider.transform.root == transform.root)
            {
                continue;
            }

            MonoBehaviour[] behaviours =
                hitCollider.GetComponentsInParent<MonoBehaviour>();

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour == null
                    || !(behaviour is IInteractable interactable)
                    || !interactable.CanInteract)
                {
                    continue;
                }

                Vector3 closestPoint =
                    hitCollider.ClosestPoint(origin);
                float distanceSquared =
                    (closestPoint - origin).sqrMagnitude;

                // Each collider contributes only its first usable interactable, because both
                // branches break. Other interactables on the same collider's parents are never
                // compared.
                if (distanceSquared > nearestDistanceSquared)
                {
                    break;
                }

                nearestDistanceSquared = distanceSquared;
                nearestInteractable = interactable;
                break;
            }
        }

        if (nearestInteractable != null)
        {
            nearestInteractable.Interact(gameObject);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 origin = _interactionOrigin != null
            ? _interactionOrigin.position
            : transform.position + Vector3.up * _interactionOriginHeight;
        Gizmos.DrawWireSphere(origin, _interactionDistance);
    }

    private void OnValidate()
    {
        _interactionDistance = Mathf.Max(0f, _interactionDistance);
        _interactionOriginHeight = Mathf.Max(0f, _interactionOriginHeight);
    }
}

/// <summary>
/// Something the player can use with E.
/// </summary>
public interface IInteractable
{
    bool CanInteract { get; }

    void Interact(GameObject interactor);
}
