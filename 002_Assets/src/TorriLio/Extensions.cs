/*
 * Adds a depth-first Search extension that returns the transform itself when its name matches,
 * otherwise the first match among its descendants in child order, or null.
 */
using UnityEngine;

public static class Extensions {
    public static Transform Search(this Transform target, string name) {
        if (target.name == name) {
            return target;
        }

        for (int i = 0; i < target.childCount; ++i) {
            Transform result = target.GetChild(i).Search(name);

            if (result != null) {
                return result;
            }
        }

        return null;
    }
}
