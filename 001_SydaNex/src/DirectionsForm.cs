using EvleNor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvleNor.Helpers;
using System;

namespace SydaNex
{
    /// <summary>
    /// A GUI Form that represents directions for taking medication, and a score for providing it in the case of a TakeableProduct instance.
    /// Setup by the ProductProvisionForm parent, which adds it to a region.
    /// </summary>
    public class DirectionsForm : MonoBehaviour
    {
        /// <summary>
        /// Button to remove this DirectionsForm from the parent ProductProvisionForm parent.
        /// </summary>
        public Button deleteButton;
        /// <summary>
        /// Text element for displaying the heading of this form -- changes with the form constructed.
        /// </summary>
        public Text headingText;
        /// <summary>
        /// The instructionsLabelForm asociated
        /// </summary>
        public InstructionsLabelForm instructionsLabelForm;
        /// <summary>
        /// InputField for displaying the score for these directions in the case of a mistake.
        /// </summary>
        public InputField scoreInput;
        /// <summary>
        /// InputField for displaying the rationale for the assigned score.
        /// </summary>
        public InputField rationaleInput;

        /// <summary>
        /// Button to move this directions form up in the hierarchy, e.g. place a higher priority on these directions.
        /// </summary>
        public Button moveUpButton;
        /// <summary>
        /// Button to move this directions form down in the hierarchy, e.g. place a lower priority on these directions.
        /// </summary>
        public Button moveDownButton;
        /// <summary>
        /// Saved InstructionsLabel based on the setup.
        /// </summary>
        protected InstructionsLabel il;

        /// <summary>
        /// Saved Score.
        /// </summary>
        protected Score scoreItem;
        /// <summary>
        /// Asserts that all of the important fields are set (done in the prefab).
        /// </summary>
        void Start()
        {
            if (instructionsLabelForm == null || scoreInput == null || rationaleInput == null || deleteButton == null)
            {
                Debug.LogError("DirectionsForm::Start::One or more fields is unset. You must do this in the prefab using the inspector.");
            }
        }

        /// <summary>
        /// Sets up the directions form based on the parent ProductProvision, the undulying KeyValue pair of InstructionsLabel and Score, and the selected product.
        /// </summary>
        /// <param name="pp">The ProductProvision that the directions are part of. Need it to delete them and to manage hierarchy.</param>
        /// <param name="directions">The KeyValuePair of InstructionsLabel and Score that the form collects.</param>
        /// <param name="selectedProduct">The product to attach for the labelled product for the InstructionsLabel Form.</param>
        public void SetupForm(ProductProvision pp, KeyValuePair<InstructionsLabel, Score> directions, TakeableProduct selectedProduct = null)
        {
            il = directions.Key;
            scoreItem = directions.Value;
            // Removes the label from the provision and then destroys the form; the Remove relies
            // on the label's Equals.
            deleteButton.onClick.AddListener(() =>
            {
                pp.instructions.Remove(il);
                Destroy(gameObject);
            });

            UpdateHeadingText();

            // Attaching the product changes the heading from coded text to the rendered label on
            // later updates.
            il.product = selectedProduct;

            instructionsLabelForm.SetupForm(il, this);

            rationaleInput.text = scoreItem.rationale;
            rationaleInput.onEndEdit.AddListener((string s) =>
            {
                scoreItem.rationale = s;
            });

            scoreInput.text = scoreItem.score.ToString();
            scoreInput.onEndEdit.AddListener((string s) =>
            {
                // A lone "-" or an empty field keeps the old score, so a number can be typed with
                // its sign first.
                if (s != "-" && s != "")
                {
                    try
                    {
                        int parsed = int.Parse(s);
                        scoreItem.score = parsed;
                    }
                    catch (Exception)
                    {
                        // Text that does not parse as an int, such as "abc" or an overflow, resets
                        // the score to 0.
                        scoreItem.score = 0;
                        scoreInput.text = "0";
                    }
                    UpdateHeadingText();
                }

            });

            // Modify the ordering of the list
            moveUpButton.onClick.AddListener(() => {
                Debug.Log("moving up");
                Dictionary<InstructionsLabel, Score> newInstructions = new Dictionary<InstructionsLabel, Score>();
                var keysValues = pp.instructions.GetEnumerator();
                bool begun = true; // this will represent whether it's the first one (will be outside the selection)
                // Placeholder until the first pair is read; it is replaced before it is ever
                // added.
                KeyValuePair<InstructionsLabel, Score> previous = new KeyValuePair<InstructionsLabel, Score>(ScriptableObject.CreateInstance<InstructionsLabel>(), ScriptableObject.CreateInstance<Score>());
                while (keysValues.MoveNext())
                {
                    if (begun)
                    {
                        // KeyValuePair equality compares this form's label and score with the pair
                        // that was captured at setup.
                        if (keysValues.Current.Equals(directions))
                        {
                            Debug.Log("can't move top option up any further");
                            return;
                        }
                        begun = false;
                        previous = keysValues.Current; // cache the pair so we don't lose it -- can be the selected object or something else
                    }
                    else
                    {
                        if (keysValues.Current.Equals(directions))
                        {
                            // we need to add it before the pair we just skipped
                            newInstructions.Add(directions.Key, directions.Value);
                            // Skips past the moved pair so the one above it is written next, which
                            // puts the two in swapped order.
                            keysValues.MoveNext();
                            // Moves the form up one place so the UI order matches the dictionary
                            // order.
                            transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);

                        }
                        newInstructions.Add(previous.Key, previous.Value);
                        previous = keysValues.Current;

                    }
                }
                // Adds the last cached pair when the loop ends without writing it, avoiding a
                // duplicate key.
                if (previous.Key != null && !newInstructions.ContainsKey(previous.Key)) // we have caught up
                {
                    newInstructions.Add(previous.Key, previous.Value);
                }
                // A new dictionary replaces the old one because Dictionary has no insert-at-index;
                // order depends on insertion order.
                pp.instructions = newInstructions;
            });

            moveDownButton.onClick.AddListener(() => {
                Debug.Log("moving down");
                Dictionary<InstructionsLabel, Score> newInstructions = new Dictionary<InstructionsLabel, Score>();
                var keysValues = pp.instructions.GetEnumerator();
                while (keysValues.MoveNext())
                {
                    if (keysValues.Current.Equals(directions))
                    {
                        if (keysValues.MoveNext())
                        {
                            // we haven't triggered the end of the dictionary
                            newInstructions.Add(keysValues.Current.Key, keysValues.Current.Value);
                            // we need to add it after the pair that followed it
                            newInstructions.Add(directions.Key, directions.Value);
                            // Moves the form down one place to match the swapped dictionary order.
                            transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
                        }
                        else
                        {
                            // we end on the selected object
                            newInstructions.Add(directions.Key, directions.Value);
                            Debug.Log("can't move the last item any later");
                            // Returning here leaves pp.instructions unchanged, so the partial
                            // newInstructions is discarded.
                            return;
                        }

                    }
                    else
                    {
                        newInstructions.Add(keysValues.Current.Key, keysValues.Current.Value);
                    }
                }
                pp.instructions = newInstructions;
            });
        }

        /// <summary>
        /// Updates the heading text to display the instructions label output and the score attached to these particular directions.
        /// </summary>
        public void UpdateHeadingText()
        {
            // Without a product the raw coded text is shown, since rendering the label reads from
            // the product.
            if (il.product == null)
            {
                headingText.text = il.ToCodedText() + " [Score " + scoreItem.score.ToString() + "]";
            }
            else
            {
                headingText.text = il.GetInstructionsLabel() + " [Score " + scoreItem.score.ToString() + "]";
            }
        }
    } // DirectionsForm
} // namespace
