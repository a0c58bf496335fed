using System;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using System.Collections.Generic;

namespace TE
{
    public class GuiListBox : GuiContainerWindowScrollable
    {
        private static readonly Vector3D itemAddStartPosition = new Vector3D(13f, 32f, 0);

        private List<GuiButton> items = new List<GuiButton>();
        private float itemYSpacing = 25;
        private Vector3D nextItemAddPosition = itemAddStartPosition;

        private GuiButtonClickDelegate onClicked;
        private GuiButtonClickDelegate onDoubleClicked;

        float addedWidgetNum = 0;

        private bool itemsCanBeSelected = false;

        /// <summary>
        /// Creates a new list box.
        /// </summary>
        /// <param name="title">The title of the list box.</param>
        /// <param name="position">The position of the list box.</param>
        /// <param name="dimensions">The size of the list box.</param>
        /// <param name="parent"></param>
        public GuiListBox(string title, Vector3D position, Vector2D dimensions, GuiWidget parent)
            : base(title, position, dimensions, parent)
        {
            // Yes, you may leave the list box easily
            ReleasesFocusEasily = true;
        }

        /// <summary>
        /// Gets the currently selected item.
        /// </summary>
        public GuiButton SelectedItem { get; private set; }

        /// <summary>
        /// Gets or sets a boolean value indicating if the items in the list box should behave like toggle buttons or normal buttons.
        /// </summary>
        public bool ItemsCanBeSelected
        {
            get
            {
                return itemsCanBeSelected;
            }
            set
            {
                itemsCanBeSelected = value;
                for (int i = 0, count = items.Count; i < count; i++)
                {
                    GuiButton item = items[i];
                    item.Toggleable = value;
                }
            }
        }

        /// <summary>
        /// Adds an item with a text given by the localization file.
        /// </summary>
        /// <param name="translationManagerKey">The translation key from the localization file.</param>
        /// <returns></returns>
        public GuiButton AddItemWithTranslatedText(string translationManagerKey)
        {
            string text = TranslationManager.Get(translationManagerKey);
            return AddItem(text);
        }

        /// <summary>
        /// Adds a new item button to the list box
        /// </summary>
        /// <param name="text">The text of the new item.</param>
        public GuiButton AddItem(string text)
        {
            GuiButton item = new GuiButton(text, nextItemAddPosition, null, 1);
            item.UseParentWidgetPosition = true;
            item.Toggleable = ItemsCanBeSelected;

            if (onClicked != null)
                item.OnClicked += onClicked;

            if (onDoubleClicked != null)
                item.OnDoubleClicked += onDoubleClicked;

            item.OnClicked += button_OnClicked;

            items.Add(item);
            this.AddChild(item, true);

            RecalculateAudioPitches();
            RecalculateSliderMultiplier();

            nextItemAddPosition.Y += itemYSpacing;

            return item;
        }

        public int GetItemPosition(GuiButton item)
        {
            return items.IndexOf(item);
        }

        public void SetItemPosition(GuiButton item, int newPositionIndex)
        {
            int currentPositionIndex = items.IndexOf(item);

            if (currentPositionIndex > -1)
            {
                // This will actually remove the item from the list.
                items.RemoveAt(currentPositionIndex);

                // Re-Insert it at the desired position.
                if (newPositionIndex > -1 && newPositionIndex <= items.Count)
                    items.Insert(newPositionIndex, item);
                else
                    Log.Write("Can't insert item at index " + newPositionIndex + " on a GuiListBox with " + items.Count + " items.", DebugLevel.Warning);
            }

            RecalculateAudioPitches();
            RecalculateSliderMultiplier();
            RecalculateItemPositions();
        }

        public void MoveItemUp(GuiButton item)
        {
            int currPos = GetItemPosition(item);

            if (currPos > 0)
                SetItemPosition(item, currPos - 1);
        }

        public void MoveItemDown(GuiButton item)
        {
            int currPos = GetItemPosition(item);

            if (currPos < items.Count - 1)
                SetItemPosition(item, currPos + 1);
        }

        /// <summary>
        /// Removes an item from the list box
        /// </summary>
        /// <param name="item">The button to remove.</param>
        public void RemoveItem(GuiButton item)
        {
            items.Remove(item);
            if (SelectedItem == item)
                SelectedItem = null;

            item.ClearEventSubscriptions();
            item.Remove();

            RemoveChild(item);

            RecalculateAudioPitches();
            RecalculateSliderMultiplier();
            RecalculateItemPositions();
        }

        /// <summary>
        /// Clears the entire list box
        /// </summary>
        public void ClearItems()
        {
            for (int i = 0; i < items.Count; i++)
            {
                GuiButton button = items[i];
                button.ClearEventSubscriptions();
                button.Remove();
                RemoveChild(button);
            }

            items.Clear();
            SelectedItem = null;
            nextItemAddPosition = itemAddStartPosition;
            RecalculateSliderMultiplier();
        }

        /// <summary>
        /// Registers a single action to be executed on the click for all buttons
        /// </summary>
        /// <param name="onClicked"></param>
        public void RegisterItemClickAction(Action<GuiButton> onClicked)
        {
            this.onClicked = new GuiButtonClickDelegate(onClicked);

            for (int i = 0, count = items.Count; i < count; i++)
            {
                GuiButton item = items[i];
                item.ClearEventSubscriptions();
                if (onDoubleClicked != null)
                    item.OnDoubleClicked += onDoubleClicked;
                item.OnClicked += this.onClicked;
                item.OnClicked += button_OnClicked;
            }
        }

        /// <summary>
        /// Registers a single action to be executed when a double click occurs on the items.
        /// </summary>
        /// <param name="onDoubleClicked"></param>
        public void RegisterItemDoubleClickAction(Action<GuiButton> onDoubleClicked)
        {
            this.onDoubleClicked = new GuiButtonClickDelegate(onDoubleClicked);

            for (int i = 0, count = items.Count; i < count; i++)
            {
                GuiButton item = items[i];
                item.ClearEventSubscriptions();
                item.OnDoubleClicked += this.onDoubleClicked;
                if (onClicked != null)
                    item.OnClicked += onClicked;
                item.OnClicked += button_OnClicked;
            }
        }

        private void button_OnClicked(GuiButton button)
        {
            if (ItemsCanBeSelected == true)
            {
                SelectedItem = button;

                // If we are a toggle button group, then all other buttons should be de-toggled.
                for (int i = 0, count = items.Count; i < count; i++)
                {
                    GuiButton item = items[i];
                    if (item != button)
                        item.UnToggle();
                }
            }
        }

        private void RecalculateAudioPitches()
        {
            int count = items.Count;
            float pitchSpacing = 0.7f / count;
            float pitch = 1.5f;

            // Loop through all the items and give each a lower pitch than the previous one
            for (int i = 0; i < count; i++)
            {
                GuiButton item = items[i];
                item.AudioPitch = pitch;
                pitch -= pitchSpacing;
            }
        }

        private void RecalculateSliderMultiplier()
        {
            float totalContentsHeight = itemYSpacing * items.Count;
            float differenceOfContentDimensions = (totalContentsHeight - boundingBox.ScaledHeight);
            ScrollBarSliderAffectedAreaHeight = Math.Max(0f, differenceOfContentDimensions + itemYSpacing * 2);
        }

        private void RecalculateItemPositions()
        {
            nextItemAddPosition = itemAddStartPosition;

            for (int i = 0, count = items.Count; i < count; i++)
            {
                GuiButton item = items[i];
                item.RelativePosition = nextItemAddPosition;
                nextItemAddPosition.Y += itemYSpacing;
            }
        }
    }
}
