// Part of the stand-in phone: shows the page as text and finds what the user taps or types into.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Phone
{
    /// <summary>
    /// Render, Tap and Type all start from Shown, the innermost current page inside navigation and
    /// tab containers. They walk its visible logical children, and reach table cells and list rows
    /// through their own paths. Tap and Type act on the first match in screen order. Unlike a real
    /// phone, nothing is drawn or laid out here. An element whose IsVisible is false is skipped
    /// whole, with its children.
    /// </summary>
    public static class Screen
    {
        static readonly object printLock = new object();
        static readonly ConditionalWeakTable<StreamImageSource, string> streamSizes = new ConditionalWeakTable<StreamImageSource, string>();

        public static void Print(string text)
        {
            lock (printLock)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// The page the user sees: inside navigation and tabs, the current one.
        /// </summary>
        public static Page Shown(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        public static string Render(Page root, Dialog dialog)
        {
            var text = new StringBuilder();
            var page = Shown(root);
            text.AppendLine("==== " + page.Title + " ====");
            if (page.Parent is TabbedPage tabs)
            {
                text.AppendLine("Tabs: " + string.Join(" ", tabs.Children.Select(t => "<" + t.Title + ">")));
            }
            if (page is ContentPage content && content.Content != null)
            {
                Walk(content.Content, text);
            }
            if (dialog != null)
            {
                text.AppendLine("---- " + dialog.Title + " ----");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    text.AppendLine(dialog.Message);
                }
                text.AppendLine(string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            return text.ToString();
        }

        static void Walk(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Label label:
                    var shown = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                    if (!string.IsNullOrWhiteSpace(shown))
                    {
                        text.AppendLine(shown.Trim());
                    }
                    return;
                case Entry entry:
                    text.AppendLine((entry.Placeholder + " = " + entry.Text).Trim());
                    return;
                case Editor editor:
                    text.AppendLine((editor.Placeholder + " = " + editor.Text).Trim());
                    return;
                case Button button:
                    text.AppendLine("[" + button.Text + "]");
                    return;
                case Image image when image.Source != null:
                    text.AppendLine("(picture: " + Picture(image.Source) + ")");
                    return;
                case ListView list:
                    foreach (var row in Rows(list))
                    {
                        text.AppendLine("* " + row.Text);
                    }
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrWhiteSpace(section.Title))
                        {
                            text.AppendLine("-- " + section.Title.Trim() + " --");
                        }
                        foreach (var cell in section)
                        {
                            WalkCell(cell, text);
                        }
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, text);
            }
        }

        static void WalkCell(Cell cell, StringBuilder text)
        {
            switch (cell)
            {
                case EntryCell entry:
                    text.AppendLine(Key(entry.Label) + " = " + entry.Text);
                    break;
                case TextCell textCell:
                    text.AppendLine(textCell.Text);
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, text);
                    break;
            }
        }

        /// <summary>
        /// A file picture by its name, a web one by its address (not fetched), a stream by its size.
        /// </summary>
        static string Picture(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource stream:
                    return streamSizes.GetValue(stream, _ =>
                    {
                        // The stream is read to its end on the UI thread by waiting on Result, and
                        // the text is cached per source, so later changes to the stream's bytes
                        // are not shown. A real Image would decode the picture and draw it
                        // instead.
                        using (var read = stream.Stream(CancellationToken.None).Result)
                        using (var bytes = new MemoryStream())
                        {
                            read.CopyTo(bytes);
                            return "photo, " + bytes.Length + " bytes";
                        }
                    });
                default:
                    return source.ToString();
            }
        }

        static string Key(string label)
        {
            return (label ?? "").Trim().TrimEnd(':').Trim();
        }

        public class Row
        {
            public ListView List;
            public int Index;
            public Cell Cell;
            public string Text;
        }

        /// <summary>
        /// A list's rows, each as its labels' texts.
        /// </summary>
        public static IEnumerable<Row> Rows(ListView list)
        {
            var cells = list.TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var labels = new StringBuilder();
                WalkCell(cells[i], labels);
                var parts = labels.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
                yield return new Row { List = list, Index = i, Cell = cells[i], Text = string.Join(" | ", parts) };
            }
        }

        /// <summary>
        /// Every element of the page in screen order, with the cells of its tables.
        /// </summary>
        public static IEnumerable<object> All(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            var children = element is TableView table
                ? table.Root.SelectMany(section => section).Cast<Element>()
                : element is ViewCell cell ? new Element[] { cell.View } : ((IElementController)element).LogicalChildren;
            foreach (var child in children.Where(c => c != null))
            {
                foreach (var found in All(child))
                {
                    yield return found;
                }
            }
        }

        /// <summary>
        /// Finds what "tap TEXT" means: a button, then a list row that contains the text.
        /// </summary>
        public static bool Tap(Page root, string what)
        {
            var page = Shown(root);
            var elements = All(page).ToList();
            var button = elements.OfType<Button>().FirstOrDefault(b => Same(b.Text, what));
            if (button != null)
            {
                if (button.IsEnabled)
                {
                    ((IButtonController)button).SendClicked();
                }
                return true;
            }
            var row = elements.OfType<ListView>().SelectMany(Rows)
                .FirstOrDefault(r => r.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            if (row != null)
            {
                row.List.NotifyRowTapped(row.Index, row.Cell);
                return true;
            }
            if (page.Parent is TabbedPage tabs)
            {
                var tab = tabs.Children.FirstOrDefault(t => Same(t.Title, what));
                if (tab != null)
                {
                    tabs.CurrentPage = tab;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Types into the entry or editor with that label or placeholder.
        /// </summary>
        public static bool Type(Page root, string key, string value)
        {
            foreach (var element in All(Shown(root)))
            {
                // The whole value is set in one assignment, so TextChanged fires once per command.
                // A real phone's keyboard changes the text one keystroke at a time.
                switch (element)
                {
                    case EntryCell cell when Same(Key(cell.Label), key) || Same(cell.Placeholder, key):
                        cell.Text = value;
                        return true;
                    case Entry entry when Same(entry.Placeholder, key):
                        entry.Text = value;
                        return true;
                    case Editor editor when Same(editor.Placeholder ?? "", key):
                        editor.Text = value;
                        return true;
                }
            }
            return false;
        }

        static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
