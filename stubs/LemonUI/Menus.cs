// A small working replacement for the LemonUI menu library, with only what src/ calls. Process reads
// the menu controls from the host stand-in, changes the selected item (each change raising its event)
// and draws the open menu through the stand-in's text natives.
using System;
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.Native;
using LemonUI.Elements;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<NativeMenu> menus = new List<NativeMenu>();

        public void Add(NativeMenu menu) => menus.Add(menu);

        public void Process()
        {
            foreach (NativeMenu menu in menus)
            {
                if (menu.Visible)
                {
                    menu.Process();
                }
            }
        }
    }
}

namespace LemonUI.Elements
{
    /// <summary>A texture drawn at a scaled position and size; the replacement never draws the banner.</summary>
    public class ScaledTexture
    {
        public ScaledTexture(PointF position, SizeF size, string dictionary, string texture)
        {
        }
    }
}

namespace LemonUI.Menus
{
    public class NativeMenu
    {
        private readonly List<NativeItem> items = new List<NativeItem>();
        private readonly string title;
        private readonly string subtitle;
        private int selected;

        /// <summary>
        /// The description and banner arguments are ignored here, whereas LemonUI shows both with
        /// the menu.
        /// </summary>
        public NativeMenu(string title, string subtitle, string description, ScaledTexture banner)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public bool Visible { get; set; }

        public void Add(NativeItem item) => items.Add(item);

        /// <summary>
        /// Every row is drawn as a plain text line through the text natives, the title at 0.1 and
        /// each row 0.03 below the one before, instead of LemonUI's textured rows.
        /// </summary>
        internal void Process()
        {
            if (Game.IsControlJustPressed(Control.MenuUp)) selected = Math.Max(0, selected - 1);
            if (Game.IsControlJustPressed(Control.MenuDown)) selected = Math.Min(items.Count - 1, selected + 1);
            if (Game.IsControlJustPressed(Control.MenuLeft)) items[selected].Step(-1);
            if (Game.IsControlJustPressed(Control.MenuRight)) items[selected].Step(1);
            if (Game.IsControlJustPressed(Control.MenuAccept)) items[selected].Activate();

            DrawRow(title + " - " + subtitle, 0);
            for (int i = 0; i < items.Count; i++)
            {
                DrawRow((i == selected ? "> " : "  ") + items[i], i + 1);
            }
        }

        private static void DrawRow(string text, int row)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, 0.7f, 0.1f + row * 0.03f);
        }
    }

    public abstract class NativeItem
    {
        protected NativeItem(string title)
        {
            Title = title;
        }

        protected string Title { get; }
        public string Description { get; set; }

        internal virtual void Step(int direction)
        {
        }

        internal virtual void Activate()
        {
        }
    }

    public class NativeListItem<T> : NativeItem
    {
        private int index;

        public NativeListItem(string title, string description, params T[] items) : base(title)
        {
            Description = description;
            Items = new List<T>(items);
        }

        public event EventHandler ItemChanged;

        public List<T> Items { get; }

        public T SelectedItem
        {
            get => Items[index];
            set => index = Items.IndexOf(value);
        }

        internal override void Step(int direction)
        {
            int next = Math.Max(0, Math.Min(Items.Count - 1, index + direction));
            if (next != index)
            {
                index = next;
                ItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override string ToString() => $"{Title} <{SelectedItem}>";
    }

    public class NativeSliderItem : NativeItem
    {
        private readonly int maximum;

        public NativeSliderItem(string title, int maximum, int value) : base(title)
        {
            this.maximum = maximum;
            Value = value;
        }

        public event EventHandler ValueChanged;

        public int Value { get; set; }

        internal override void Step(int direction)
        {
            int next = Math.Max(0, Math.Min(maximum, Value + direction));
            if (next != Value)
            {
                Value = next;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override string ToString() => $"{Title} {Value}/{maximum}";
    }

    public class NativeCheckboxItem : NativeItem
    {
        public NativeCheckboxItem(string title, bool check) : base(title)
        {
            Checked = check;
        }

        public event EventHandler CheckboxChanged;

        public bool Checked { get; set; }

        internal override void Activate()
        {
            Checked = !Checked;
            CheckboxChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => $"{Title} [{(Checked ? "x" : " ")}]";
    }
}
