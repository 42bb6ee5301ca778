// A small working replacement for the LemonUI menus (LemonUI.SHVDN3), not the real library: each visible
// menu moves its selection, activates the selected item and closes on the game stand-in's menu controls,
// and draws itself on the stand-in's screen as text.
using System;
using System.Collections.Generic;
using GTA;
using GTA.UI;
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
                    menu.Process();
            }
        }
    }
}

namespace LemonUI.Menus
{
    public class NativeMenu
    {
        private readonly string title;
        private readonly string subtitle;
        private readonly List<NativeItem> items = new List<NativeItem>();
        private int selected;

        public NativeMenu(string title, string subtitle)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public bool Visible { get; set; }

        public void Add(NativeItem item) => items.Add(item);

        internal void Process()
        {
            if (Game.IsControlJustPressed(Control.FrontendUp))
                selected = (selected + items.Count - 1) % items.Count;
            if (Game.IsControlJustPressed(Control.FrontendDown))
                selected = (selected + 1) % items.Count;
            if (Game.IsControlJustPressed(Control.FrontendAccept))
                items[selected].Activate();
            if (Game.IsControlJustPressed(Control.FrontendCancel))
                Visible = false;
            if (!Visible)
                return;

            Screen.Lines.Add($"menu: {title} - {subtitle}");
            for (int i = 0; i < items.Count; i++)
                Screen.Lines.Add((i == selected ? "> " : "  ") + items[i].Title);
            Screen.Lines.Add("  " + items[selected].Description);
        }
    }

    public class NativeItem
    {
        public NativeItem(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; set; }
        internal string Description { get; }

        public event EventHandler Activated;

        internal void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }
}
