/*
 * Shows an integer temperature on a row of sprite digits and rebuilds it once a second. Start
 * creates displaySize digit images and reverses their order, so index 0 takes the first value
 * GetIntArray produces. UpdateDisplay first sets every position to sprite 0. It then writes the
 * number's sprite indexes from that end, the unit sign first and then the digits, least
 * significant first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaNex
{
    public class TempDisplay : MonoBehaviour
    {
        public int displaySize = 4;
        private RectTransform[] numbers;
        public int temperature;
        private Sprite[] sprites;
        public GameObject numberPrefab;

        void Start()
        {
            List<RectTransform> tempList = new List<RectTransform>();
            for (int i = 0; i < this.displaySize; i++)
            {
                GameObject newNum = GameObject.Instantiate(this.numberPrefab, this.transform.position, this.transform.rotation);
                newNum.transform.SetParent(this.transform);
                tempList.Add(newNum.transform as RectTransform);
            }
            // After reversing, numbers[0] is the last image created.
            tempList.Reverse(); // right to left !!!
            this.numbers = tempList.ToArray();
            sprites = Resources.LoadAll<Sprite>("LEDnumbers02");
            // Refreshes every second, starting one second after Start, so a change to temperature
            // shows within a second.
            InvokeRepeating("UpdateDisplay", 1f, 1f);
        }

        void UpdateDisplay()
        {
            ResetDisplay();
            int[] vals = this.GetIntArray(this.temperature);
            // Values beyond displaySize are dropped. For example, with 4 positions, -123 gives
            // [10,3,2,1,11] and the dash does not appear.
            for (int i = 0; i < this.numbers.Length && i < vals.Length; i++)
            {
                this.numbers[i].GetComponent<Image>().sprite = this.sprites[vals[i]];
            }
        }

        void ResetDisplay()
        {
            for (int i = 0; i < this.numbers.Length; i++)
            {
                this.numbers[i].GetComponent<Image>().sprite = this.sprites[0];
            }
        }

        int[] GetIntArray(int num)
        {

            // Builds sprite indexes in display order: 10 first, then the digits lowest first, then
            // 11 for a minus. For example, 23 gives [10,3,2] and -5 gives [10,5,11]. 0 gives only
            // [10], so every other position keeps sprite 0.
            List<int> listOfInts = new List<int>();
            bool negative = false;
            if (num < 0)
            {
                num = Mathf.Abs(num);
                negative = true;
            }
            listOfInts.Add(10); // degrees C
            while (num > 0)
            {
                listOfInts.Add(num % 10);
                num = num / 10;
            }
            if (negative)
                listOfInts.Add(11); // dash
            return listOfInts.ToArray();
        }


        // Update is called once per frame
        void Update()
        {

        }
    }
}
