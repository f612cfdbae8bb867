/*
 * Gives access to an object's icon sprite, name, description text and GameObject.
 */
using UnityEngine;


public interface IUnlockable
{
    Sprite GetIcon();
    string GetName();
    string GetDescription();
    GameObject GetGameObject();
}
