using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Прогресс игрока. Сериализуем в PlayerPrefs
/// </summary>
[System.Serializable]
public class DataSave
{
    // Монеты игрока
    public int coin;
    /// <summary>
    /// Same order as db.drinks, and true means locked.
    /// </summary>
    public List<bool> drinksLockL;
    public List<bool> fruitLockL;


}
