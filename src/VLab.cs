using UnityEngine;

/// <summary>
/// Helpers over the object tree.
/// </summary>
public static class VLab {

    // Потомок с этим именем на любой глубине, активный или нет
    public static GameObject findChildObj (Transform parent, string name) {
        foreach (Transform child in parent) {
            if (child.gameObject.name == name) {
                return child.gameObject;
            }
            GameObject found = findChildObj (child, name);
            if (found != null) {
                return found;
            }
        }
        return null;
    }

    // Удалить всех детей
    public static void destroyAllChild (Transform parent) {
        foreach (Transform child in parent) {
            Object.Destroy (child.gameObject);
        }
    }
}
