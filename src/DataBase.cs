/*
 * Inspector-filled catalog of drinks and fruit, with their names, sprites, colors, prefabs and
 * costs, plus the coins paid for one watched ad.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataBase : MonoBehaviour
{
    [System.Serializable]
    public class Drink
    {
        public string name;
        public List<Sprite> fruitSpriteL;
        public List<Sprite> fruitSpriteL2;
        public Color color;
        public bool isTwoFruit;
        public Color color2;
        /// <summary>
        /// A cost of 0 means the item starts unlocked, and -1 means it can only be unlocked by
        /// watching an ad.
        /// </summary>
        public int cost;
    }

    // Список напитков
    public List<Drink> drinks;

    [System.Serializable]
    public class Fruit
    {
        public string name;
        public int cost;
        public GameObject prefabObj;

    }

    // Список фруктов
    public List<Fruit> fruit;

    // Монеты за рекламу
    public int coinForAds = 30;

}
