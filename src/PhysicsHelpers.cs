using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PhysicsHelpers
{
    private static readonly Collider[] OverlapCache = new Collider[32];

    /// <summary>
    /// The six axes plus eight diagonals. Each diagonal has unit length: 0.408248² + 0.816497² +
    /// 0.408248² ≈ 1, so the test distance is not scaled.
    /// </summary>
    public static readonly Vector3[] AllDirections = new[]
    {
        Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back,
        new Vector3(0.408248f, 0.816497f, 0.408248f), new Vector3(-0.408248f, 0.816497f, 0.408248f),
        new Vector3(0.408248f, 0.816497f, -0.408248f), new Vector3(-0.408248f, 0.816497f, -0.408248f),
        new Vector3(0.408248f, -0.816497f, 0.408248f), new Vector3(-0.408248f, -0.816497f, 0.408248f),
        new Vector3(0.408248f, -0.816497f, -0.408248f), new Vector3(-0.408248f, -0.816497f, -0.408248f)
    };

    /// <summary>
    /// Same as AllDirections but with no straight down and no downward diagonals, so the result
    /// never ends up lower than the start.
    /// </summary>
    public static readonly Vector3[] SafeDirections = new[]
    {
        Vector3.up, // Only upward priority - most stable for sinking ships
        Vector3.left, Vector3.right, Vector3.forward, Vector3.back,
        new(0.408248f, 0.816497f, 0.408248f),
        new(-0.408248f, 0.816497f, 0.408248f),
        new(0.408248f, 0.816497f, -0.408248f),
        new(-0.408248f, 0.816497f, -0.408248f)
    };

    public static readonly Vector3[] Upward = new[]
    {
        Vector3.up
    };

    /// <summary>
    /// Ring search on the horizontal plane around the vehicle, widening the radius step by step
    /// </summary>
    public static Vector3 FindSafePositionSpherical(GameObject targetObject, Vector3 desiredPosition,
        Quaternion desiredRotation, int layerMask = -1)
    {
        if (targetObject == null)
        {
            Debug.LogWarning("FindSafePosition: targetObject or desiredTransform is null");
            return desiredPosition;
        }
        // Get vehicle bounds

        var localColliders = targetObject.GetComponentsInChildren<Collider>().Where(col => !col.isTrigger && col.enabled && col.gameObject.activeInHierarchy).ToList();

        // With no solid, enabled, active colliders there is nothing to measure, so the position is
        // returned unchanged.
        if (localColliders.Count == 0)
        {
            return desiredPosition;
        }

        var vehicleBounds = localColliders[0].bounds;
        for (int i = 1; i < localColliders.Count; i++)
        {
            vehicleBounds.Encapsulate(localColliders[i].bounds);
        }

        var safePosition = desiredPosition;

        var localCenter = vehicleBounds.center;
        var localSize = vehicleBounds.size;

        // Bounds are world-space, so this is the vector from the pivot to the bounds center.
        // It is added to every tested point to place the check box, and the pivot point is what gets returned.
        var offsetFromTransformToBounds = localCenter - targetObject.transform.position;

        var safeCheckPosition = safePosition + offsetFromTransformToBounds;
        // Check if current position is safe (no collision)
        if (!CheckOverlapAtPosition(safeCheckPosition, localSize, desiredRotation, layerMask, localColliders))
        {
            return safePosition;
        }


        var searchRadius = 0.5f;
        var maxSearchRadius = 10f; // Maximum search distance
        var directionsInSphere = 8; // Number of directions to test per radius

        // Search outward from desired position in growing rings
        for (; searchRadius <= maxSearchRadius; searchRadius += 0.5f)
        {
            for (var i = 0; i < directionsInSphere; i++)
            {
                // Generate direction on the horizontal ring
                var angle = (360f / directionsInSphere) * i;
                // Angles step by 45 degrees when there are 8 directions, starting at forward. The
                // ring is flat, so this search never moves the object up or down.
                var direction = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                // Test position at current radius
                var candidatePosition = desiredPosition + direction * searchRadius;

                var candidateCheckPosition = candidatePosition + offsetFromTransformToBounds;

                // Check if position has no overlap
                if (!CheckOverlapAtPosition(candidateCheckPosition, localSize, desiredRotation, layerMask, localColliders))
                {
                    return candidatePosition;
                }
            }
        }

        // Fallback: if no safe position found, return original position
        Debug.LogWarning("FindSafePosition: Could not find collision-free position for " + targetObject.name);
        // On failure this returns the raw desired position the caller passed
        // in.
        return desiredPosition;
    }

    /// <summary>
    /// Finds safe position by testing directions in order
    /// </summary>
    public static Vector3 FindSafePositionDirectional(GameObject targetObject, Vector3 desiredPosition,
        Quaternion desiredRotation, Vector3[] directions = null, float distanceStep = 0.1f,
        int layerMask = -1)
    {
        if (targetObject == null)
        {
            Debug.LogWarning("FindSafePosition: targetObject or desiredTransform is null");
            return desiredPosition;
        }
        // Get vehicle bounds

        var localColliders = targetObject.GetComponentsInChildren<Collider>().Where(col => !col.isTrigger && col.enabled && col.gameObject.activeInHierarchy).ToList();

        if (localColliders.Count == 0)
        {
            return desiredPosition;
        }

        var vehicleBounds = localColliders[0].bounds;
        for (int i = 1; i < localColliders.Count; i++)
        {
            vehicleBounds.Encapsulate(localColliders[i].bounds);
        }

        var localSize = vehicleBounds.size;
        var boundsCenterOffset = vehicleBounds.center - targetObject.transform.position;

        // Check if current position is safe
        if (!CheckOverlapAtPosition(desiredPosition + boundsCenterOffset, localSize, desiredRotation, layerMask, localColliders))
        {
            return desiredPosition;
        }

        // A step of zero or less would never reach maxDistance. It is replaced by a tenth of the
        // bounds diagonal, with a floor of 0.1.
        if (distanceStep <= 0f)
        {
            distanceStep = Mathf.Max(0.1f, localSize.magnitude * 0.1f);
        }

        // Try directions in order
        directions ??= new[] { Vector3.up, Vector3.forward, Vector3.back, Vector3.left, Vector3.right };
        var testDistance = 0f;
        var maxDistance = 10f;

        while (true)
        {
            testDistance += distanceStep;
            if (testDistance > maxDistance)
            {
                break;
            }

            // For each distance, directions are tried in array order, so earlier entries win at
            // equal distance.
            foreach (var testDirection in directions)
            {
                var testPosition = desiredPosition + testDirection * testDistance;

                if (!CheckOverlapAtPosition(testPosition + boundsCenterOffset, localSize, desiredRotation, layerMask, localColliders))
                {
                    return testPosition;
                }
            }
        }

        return desiredPosition; // Fallback
    }

    /// <summary>
    /// Finds safe position by testing directions in order, using collider penetration checks
    /// </summary>
    public static Vector3 FindSafePositionPenetrated(GameObject targetObject, Vector3 desiredPosition,
        Quaternion desiredRotation, Vector3[] directions, float distanceStep = 0.1f,
        int layerMask = -1)
    {
        if (targetObject == null)
        {
            Debug.LogWarning("FindSafePosition: targetObject or desiredTransform is null");
            return desiredPosition;
        }

        var localColliders = targetObject.GetComponentsInChildren<Collider>()
            .Where(col => !col.isTrigger && col.enabled && col.gameObject.activeInHierarchy).ToList();

        if (localColliders.Count == 0)
        {
            return desiredPosition;
        }

        var vehicleBounds = localColliders[0].bounds;
        for (int i = 1; i < localColliders.Count; i++)
        {
            vehicleBounds.Encapsulate(localColliders[i].bounds);
        }

        var localSize = vehicleBounds.size;
        var localCenter = vehicleBounds.center;
        // Points the same way as the ring search's offset: this one runs from the pivot to
        // the bounds center.
        var localOffset = localCenter - targetObject.transform.position;

        // Check if current position is safe
        if (!HasPenetrationAtPosition(targetObject.transform, desiredPosition, localOffset,
                localSize, desiredRotation, layerMask, localColliders))
        {
            return desiredPosition;
        }

        if (distanceStep <= 0f)
        {
            distanceStep = Mathf.Max(0.1f, localSize.magnitude * 0.1f);
        }

        var searchDistance = 0f;
        var maxSearchDistance = 10f;

        // Try the given directions at growing distances
        while (true)
        {
            searchDistance += distanceStep;
            if (searchDistance > maxSearchDistance)
            {
                break;
            }

            foreach (var direction in directions)
            {
                var testPosition = desiredPosition + direction * searchDistance;
                if (!HasPenetrationAtPosition(targetObject.transform, testPosition, localOffset,
                        localSize, desiredRotation, layerMask, localColliders))
                {
                    return testPosition;
                }
            }
        }

        return desiredPosition; // Fallback
    }

    /// <summary>
    /// Checks penetration between source and target collider at specific transforms
    /// </summary>
    public static bool ComputePenetration(Collider source, Collider target,
        Vector3 position, Quaternion rotation,
        out Vector3 direction, out float distance)
    {
        direction = Vector3.zero;
        distance = 0f;

        if (source == null || target == null)
        {
            return false;
        }

        // The target is tested at its current world pose. Only the source collider is moved to the
        // candidate pose.
        return Physics.ComputePenetration(source, position, rotation,
            target, target.transform.position, target.transform.rotation,
            out direction, out distance);
    }

    // Helper method to check penetration for a specific position
    public static bool HasPenetrationAtPosition(Transform root, Vector3 position,
        Vector3 overlapBoxCenterOffset, Vector3 size,
        Quaternion rotation, LayerMask layerMask,
        List<Collider> colliders)
    {
        // The bounds-center offset is measured in world axes at the current pose, brought into the
        // root's local axes, then turned by the desired rotation to place the check box.
        var localBackwardsCheckOffset = rotation * (Quaternion.Inverse(root.rotation) * overlapBoxCenterOffset);


        var checkPosition = position + localBackwardsCheckOffset;
        // Half extents a touch under half the size (0.495 instead of 0.5), so a box sitting flush
        // against a surface is not counted as touching it. Example: size (4,2,6) gives half
        // extents (1.98,0.99,2.97).
        var safeCheckSize = size * 0.495f;

        // OverlapCache holds 32 entries, so only the first 32 overlapping colliders are tested.
        // The buffer is static and shared, so two calls must not run at the same time.
        var centerColliderCount = Physics.OverlapBoxNonAlloc(checkPosition, safeCheckSize, OverlapCache, rotation,
            layerMask, QueryTriggerInteraction.Ignore);

        bool hasPenetration = false;
        var aggregateDirection = Vector3.zero;

        for (var i = 0; i < centerColliderCount; i++)
        {
            var collider = OverlapCache[i];
            // The object's own colliders are skipped so it never blocks itself.
            if (collider == null || colliders.Contains(collider))
            {
                continue;
            }

            for (int j = 0; j < colliders.Count; j++)
            {
                Collider sourceCollider = colliders[j];

                if (sourceCollider == null || !sourceCollider.enabled || sourceCollider.isTrigger ||
                    !sourceCollider.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // Local = vehicle-relative collider pose; apply the desired rotation so checks align with colliders.
                GetRelativePose(root, sourceCollider.transform, out var localColliderPosition,
                    out var localColliderRotation);
                // Each child collider is posed as if the root stood at position with the given
                // rotation, taken from its current offset relative to the root.
                var sourceColliderWorldPosition = position + rotation * localColliderPosition;
                var sourceColliderWorldRotation = rotation * localColliderRotation;

                if (ComputePenetration(sourceCollider, collider, sourceColliderWorldPosition,
                        sourceColliderWorldRotation, out var direction, out var distance))
                {
                    hasPenetration = true;
                    aggregateDirection += direction * distance;
                }
            }
        }

        // A hit only counts if the summed push vectors are not near zero. Contacts that cancel
        // out, or only report a zero distance, are treated as clear.
        return hasPenetration && aggregateDirection.sqrMagnitude > 0.000001f;
    }

    private static void GetRelativePose(Transform root, Transform target, out Vector3 localPosition, out Quaternion localRotation)
    {
        localPosition = root.InverseTransformPoint(target.position);
        localRotation = Quaternion.Inverse(root.rotation) * target.rotation;
    }

    // Helper method for simple collision overlap checking

    public static bool CheckOverlapAtPosition(Vector3 position, Vector3 size, Quaternion rotation, int layerMask,
        List<Collider> excludeColliders)
    {
        // Same 0.495 shrink as the penetration check. The box uses world-axis bounds size but is
        // turned by rotation, so for a rotated object it only roughly matches the real shape.
        var overlapCheckSize = size * 0.495f;

        // This call allocates a new array on each use, unlike the cached buffer used for the
        // penetration check.
        var overlaps = Physics.OverlapBox(position, overlapCheckSize, rotation, layerMask,
            QueryTriggerInteraction.Ignore);

        foreach (var overlapCollider in overlaps)
        {
            if (!excludeColliders.Contains(overlapCollider))
            {
                return true;
            }
        }

        return false;
    }
}
