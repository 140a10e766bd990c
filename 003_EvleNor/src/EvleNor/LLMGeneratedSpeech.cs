/*
 * Splits a text response on single spaces into SpeechLine objects of up to 14 words each, and
 * gives every line a fixed 5-second duration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class LLMGeneratedSpeech :ScriptableObject
    {
        private const int wordsPerLine = 14;
        public List<SpeechLine> ParseResponse(string response)
        {
            List<SpeechLine> lines = new List<SpeechLine>();
            string[] words = response.Split(" ", System.StringSplitOptions.None);

            // Ceiling division: 30 words give (30 + 13) / 14 = 3 lines of 14, 14 and 2 words. An
            // empty string splits into one empty word and still yields one line.
            for (int i = 0; i < (words.Length + wordsPerLine - 1) / wordsPerLine; i++)
            {
                SpeechLine newLine = CreateInstance<SpeechLine>();
                string lineText = "";
                for (int j = 0; j < wordsPerLine; j++)
                {

                    int section = i * wordsPerLine;
                    if (words.Length <= (section + j)) break;
                    // Every word, including the last, is followed by a space. Runs of spaces yield
                    // empty words that count toward the 14.
                    lineText += words[section + j] + " ";
                }

                newLine.text = lineText;
                newLine.duration = 5;
                lines.Add(newLine);
            }

            Debug.Log("parsed");

            return lines;
        }
    }
}
