/*
 * Drives DNA's WinForms helpers through real controls in this process. ConfigurationEditor is
 * handed a Config object and builds controls for its fields. The test finds those controls by
 * their text with the recursive All helper, edits them as a user would, and checks the object
 * after each change, down to list items, a nested class and a struct field. The second test checks
 * the form helpers: suspending drawing around a change, setting a bar's state, and running a
 * delegate on the form's thread from a worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DNA.Forms;
using DNA.Utils.Forms;
using Xunit;

namespace DNA.Tests
{
    public class FormsTests
    {
        public class Item { public string Label = "new"; }
        public class Inner { public double Ratio = 0.5; }
        public struct Spot { public int X; }
        /// <summary>
        /// Each field starts with a distinct value so its control can be picked out by text: "Ann"
        /// and "3" for the text boxes, the only bool for the single check box, and "first" for the
        /// one list item.
        /// </summary>
        public class Config
        {
            public string Name = "Ann";
            public int Count = 3;
            public bool Enabled = false;
            [ConfigEditor(Hidden = true)] public string Secret = "hidden";
            public List<Item> Items = new List<Item> { new Item { Label = "first" } };
            public Inner Nested = new Inner();
            public Spot Place;
        }

        /// <summary>
        /// Depth-first walk that yields every control of type T at any depth below root, but not
        /// root itself, because the editor nests its controls inside panels.
        /// </summary>
        static IEnumerable<T> All<T>(Control root) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

        [Fact]
        public void ConfigurationEditorEditsTheObjectsFieldsAndSavesIt()
        {
            var config = new Config();
            object saved = null;
            using (var editor = new ConfigurationEditor())
            {
                editor.OnSave += (sender, e) => saved = sender;
                editor.GiveConfig(config);
                editor.Show();
                var boxes = All<TextBox>(editor.RootSplit.Panel1).ToList();
                Assert.DoesNotContain(boxes, b => b.Text == "hidden");
                boxes.Single(b => b.Text == "Ann").Text = "Bob";
                boxes.Single(b => b.Text == "3").Text = "7";
                boxes.Single(b => b.Text == "7").Text = "x";
                var check = All<CheckBox>(editor.RootSplit.Panel1).Single();
                // OnClick is protected, so it is called through reflection to toggle the box the
                // way a click would, turning Enabled from false to true.
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(check, new object[] { EventArgs.Empty });
                Assert.Equal(("Bob", 7, true), (config.Name, config.Count, config.Enabled));

                var buttons = All<Button>(editor.RootSplit.Panel1).ToList();
                buttons.Single(b => b.Text == "[Items] -->").PerformClick();
                var list = All<ListBox>(editor.RootSplit.Panel2).Single();
                All<Button>(editor.RootSplit.Panel2).Single(b => b.Text == "➕").PerformClick();
                Assert.Equal(2, config.Items.Count);
                All<TextBox>(editor.RootSplit.Panel2).Single(b => b.Text == "new").Text = "second";
                Assert.Equal("second", config.Items[1].Label);
                list.SelectedIndex = 0;
                // With index 0 selected, the delete removes "first" and leaves only the item
                // edited to "second".
                All<Button>(editor.RootSplit.Panel2).Single(b => b.Text == "❌").PerformClick();
                Assert.Equal("second", config.Items.Single().Label);

                buttons.Single(b => b.Text == "Nested -->").PerformClick();
                All<TextBox>(editor.RootSplit.Panel2).Single(b => b.Text == "0.5").Text = "0.25";
                Assert.Equal(0.25, config.Nested.Ratio);
                buttons.Single(b => b.Text == "Place -->").PerformClick();
                All<TextBox>(editor.RootSplit.Panel2).Single(b => b.Text == "0").Text = "4";
                // Place is a struct, and the edit still reaches config.Place itself.
                Assert.Equal(4, config.Place.X);

                // The save button raises OnSave with the edited object itself as sender.
                editor.toolStripButton1.PerformClick();
                Assert.Same(config, saved);
            }
        }

        [Fact]
        public void HelpersUpdateControlsAndRunOnTheirThread()
        {
            using (var form = new Form())
            {
                var bar = new ProgressBar();
                form.Controls.Add(bar);
                form.Show();
                form.BeginControlUpdate();
                bar.Value = 40;
                form.EndControlUpdate();
                bar.SetState(2);
                // The value set between BeginControlUpdate and EndControlUpdate is kept, and
                // SetState does not change it.
                Assert.Equal(40, bar.Value);

                var ui = Thread.CurrentThread;
                Thread ranOn = null;
                form.InvokeIfRequired(() => ranOn = Thread.CurrentThread);
                Assert.Same(ui, ranOn);
                // The loop pumps messages on this thread until the worker finishes, so a call sent
                // to the form's thread can run here rather than wait.
                var worker = Task.Run(() => form.InvokeIfRequired(() => ranOn = Thread.CurrentThread));
                while (!worker.IsCompleted) Application.DoEvents();
                worker.Wait();
                Assert.Same(ui, ranOn);
            }
        }
    }
}
