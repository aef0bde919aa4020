/*
 * Builds a form that edits any object through reflection. GiveConfig starts ParseObject on the
 * root split, and ParseObject turns the object's public instance fields into rows on the left.
 * Strings, numeric types and char get text boxes, bools get check boxes, and lists and every other
 * type get buttons that open a nested split on the right and recurse. Inputs write into the fields
 * as they change, and a boxed struct child gets a storeBack callback that passes each edit up
 * through its parents. Resize then fits the nested splits to their content.
 */
using DNA.Utils.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DNA.Forms
{
    public class ConfigurationEditor : Form
    {
        public object Config;
        /// <summary>
        /// Hooks named by ConfigEditorAttribute.PostProcess. Each runs on every text change of a
        /// string field, with the text box, field name and owning object. A non-null result, cast
        /// to string, is stored in place of the typed text, and a name with no entry is ignored.
        /// </summary>
        public Dictionary<string, Func<object, object, object, object>> PostProcessFunctions = new Dictionary<string, Func<object, object, object, object>>();
        /// <summary>
        /// Hooks named by ConfigEditorAttribute.PreProcess. Each runs once while a string row is
        /// built, with the text box, field name, owning object and current value. The result is
        /// discarded, so a hook works by changing the control.
        /// </summary>
        public Dictionary<string, Func<object, object, object, object, object>> PreProcessFunctions = new Dictionary<string, Func<object, object, object, object, object>>();
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Raised by the Save toolbar button with Config as sender, and only when a handler is
        /// attached.
        /// </summary>
        public event EventHandler OnSave;
        public ConfigurationEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// ParseObject adds rows to the root panels without clearing them, so a second call lays
        /// the new rows over the old ones.
        /// </summary>
        public void GiveConfig(object obj)
        {

            this.Config = obj;
            ParseObject(this.Config, this.RootSplit.Panel1, this.RootSplit.Panel2);
        }


        /// <summary>
        /// With isList the object is shown as a list box with add and remove buttons, and the
        /// selected item is edited on the right. Field rows are still created but are not placed on
        /// the panel. storeBack runs after each edit of Obj, to store a boxed struct back where it
        /// was read from.
        /// </summary>
        public void ParseObject(object Obj, Control leftPanel, Control rightPanel, bool isList = false, Action storeBack = null)
        {
            // Row counter that only advances for fields that get a row, so hidden or
            // abstract-typed fields leave no gap. The third shown row sits at Top 10 + 2 × 30 =
            // 70.
            var index = 0;

            // Values are read once here; the button handlers call GetFields again at click time so
            // they see the field's current value.
            var fields = GetFields(Obj);
  

            var labels = new List<Label>();
            var inputs = new List<Control>();
            // Created on every call but only placed on the panel in list mode.
            ListBox listBoxOptional = new ListBox();
            if (isList)
            {
                var buttonAdd = new Button() { Text = "➕" };
                var buttonRemove = new Button() { Text = "❌" };
                // Leaves room for the add and remove buttons, which sit in a row above the list.
                listBoxOptional.Height = leftPanel.Height - buttonAdd.Height;



                buttonAdd.Click += (sender, e) =>
                {
                    // The element type comes from Obj's first generic argument, so list mode
                    // expects a generic list. Activator needs that type to be a value type or to
                    // have a public parameterless constructor.
                    var type = Obj.GetType().GetGenericArguments()[0];
                    var item = Activator.CreateInstance(type);
                    listBoxOptional.Items.Add(item);
                    ((System.Collections.IList)Obj).Add(item);
                    // Selecting the new item raises SelectedIndexChanged, which opens it on the
                    // right.
                    listBoxOptional.SelectedIndex = listBoxOptional.Items.Count - 1;
                };
                buttonRemove.Click += (sender, e) =>
                {
                    if (listBoxOptional.SelectedItem != null)
                    {
                        ((System.Collections.IList)Obj).Remove(listBoxOptional.SelectedItem);
                        // The right panel still shows the removed item, so it is emptied.
                        // Disposing a control also removes it from its parent, which is what lets
                        // the loop empty Controls.
                        listBoxOptional.Items.Remove(listBoxOptional.SelectedItem);
                        while (rightPanel.Controls.Count > 0) rightPanel.Controls[0].Dispose();
                    }
                };
                // Rebuilds the right panel for the chosen element, and a nested generic list opens
                // as another list view.
                listBoxOptional.SelectedIndexChanged += (sender, e) =>
                 {
                     if (listBoxOptional.SelectedItem != null)
                     {
                         // The element is found again with IndexOf, which matches by Equals, so
                         // among equal elements the first one is opened.
                         var selectedIndex = ((System.Collections.IList)Obj).IndexOf(listBoxOptional.SelectedItem);
                         var newObj = ((System.Collections.IList)Obj)[selectedIndex];

                         while (rightPanel.Controls.Count > 0) rightPanel.Controls[0].Dispose();
                         var split = CreatePanel();
                         rightPanel.Controls.Add(split);

                         var newType = newObj.GetType();
                         var newIsList = newType.IsGenericType && newType.GetGenericTypeDefinition() == typeof(List<>);

                         ParseObject(newObj, split.Panel1, split.Panel2, newIsList);
                     }
                 };

                if (Obj is System.Collections.IList)
                {

                    // A list box takes no null item, so null elements are not listed.
                    foreach (var o in (System.Collections.IList)Obj)
                        if (o != null) listBoxOptional.Items.Add(o);
                }
                buttonRemove.Left = buttonAdd.Width;
                listBoxOptional.Top = buttonAdd.Height;
                listBoxOptional.Left = 0;
                // The list sits below both buttons and is as wide as the two: with the default
                // 75-pixel buttons it is 150 wide.
                listBoxOptional.Width = buttonRemove.Right - buttonAdd.Left;
                leftPanel.Controls.Add(buttonRemove);
                leftPanel.Controls.Add(buttonAdd);
                leftPanel.Controls.Add(listBoxOptional);

                listBoxOptional.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            }
            foreach (var field in fields)
            {
                // Abstract classes and interfaces get no row, since the nested editors below build
                // missing values with Activator.CreateInstance on the field's type.
                if (field.Value.ValueType.IsAbstract) continue;
                var fieldAttribute = Obj.GetType().GetField(field.Key).GetCustomAttribute<ConfigEditorAttribute>();
                var propHidden = fieldAttribute?.Hidden ?? false;
                if (propHidden) continue;
                var propMask = fieldAttribute?.Mask ?? false;
                var propPostProcess = fieldAttribute?.PostProcess;
                var propPreProcess = fieldAttribute?.PreProcess;
                // Sizes of zero or less count as unset.
                var propWidth = fieldAttribute?.Width > 0 ? fieldAttribute.Width : (int?)null;
                var propMinWidth = fieldAttribute?.MinWidth > 0 ? fieldAttribute.MinWidth : (int?)null;
                var propMaxWidth = fieldAttribute?.MaxWidth > 0 ? fieldAttribute.MaxWidth : (int?)null;

                // Fixed-size label; ResizeLabels later gives every label the width of the widest
                // text.
                Control label = new Label() { Text = field.Key, AutoSize = false };
                Control input = null;
                var type = field.Value.ValueType;
                if (field.Value.ValueType == typeof(string))
                {
                    // A null string shows as the text null on a yellow box, and BindInputToObject
                    // turns that text back into null. The literal word null therefore cannot be
                    // stored.
                    var valueString = Convert.ChangeType(field.Value.Value, type);
                    input = new TextBox() { Text = valueString?.ToString() ?? "null" };

                    if (propPreProcess != null)
                        if (PreProcessFunctions.ContainsKey(propPreProcess))
                            PreProcessFunctions[propPreProcess]?.Invoke(input, field.Key, Obj, valueString);
                    // Masking paints the text in the background color. It is reapplied after each
                    // edit because BindInputToObject recolors the background.
                    if (propMask)
                        input.ForeColor = input.BackColor;

                    if (valueString == null)
                        input.BackColor = Color.LightYellow;

                    input.TextChanged += (sender, e) =>
                    {
                        string overrideValue = null;
                        if (propPostProcess != null)
                            if (PostProcessFunctions.ContainsKey(propPostProcess))
                                overrideValue = (string)PostProcessFunctions[propPostProcess]?.Invoke(input, field.Key, Obj);

                        BindInputToObject(input as TextBox, field.Key, Obj, overrideValue);
                        storeBack?.Invoke();
                        if (propMask)
                        {
                            input.ForeColor = input.BackColor;
                        }

                    };
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    // The row is this button alone: label is nulled below, and ResizeInputs sizes
                    // the button to the widest input text.
                    input = new Button() { Text = "[" + field.Key + "] -->" };
                    input.Click += (sender, e) =>
                    {
                        while (rightPanel.Controls.Count > 0) rightPanel.Controls[0].Dispose();
                        var allFields = GetFields(Obj);
                        var valueObjectMapped = allFields[field.Key];
                        var value = valueObjectMapped.Value;
                        var split = CreatePanel();
                        rightPanel.Controls.Add(split);


                        // A null list field gets a new empty list of the field's type, stored
                        // before display so items added in the view land in the field.
                        if (valueObjectMapped.Value == null)
                        {
                            //if there is no object, we need to create it


                            var newValue = Activator.CreateInstance(type);
                            var fieldInConfig = Obj.GetType().GetField(field.Key);
                            var underlyingType = Nullable.GetUnderlyingType(valueObjectMapped.ValueType) ?? valueObjectMapped.ValueType;

                            var safeVal = newValue == null ? null : Convert.ChangeType(newValue, underlyingType);

                            fieldInConfig.SetValue(Obj, safeVal);
                            storeBack?.Invoke();
                            value = newValue;
                        }

                        var info = value ?? Activator.CreateInstance(type);

                        // No storeBack is passed, because the field holds the list by reference.
                        ParseObject(info, split.Panel1, split.Panel2, true);


                    };
                    label = null;
                }
                else if (field.Value.ValueType == typeof(int) || field.Value.ValueType == typeof(long) || field.Value.ValueType == typeof(float) || field.Value.ValueType == typeof(double) || field.Value.ValueType == typeof(decimal) || field.Value.ValueType == typeof(Int16) || field.Value.ValueType == typeof(char))
                {
                    // Text is converted on each change. Text that does not convert, such as 12a
                    // for an int, turns the box salmon and leaves the field as it was.
                    var valueString = Convert.ChangeType(field.Value.Value, type);
                    input = new TextBox() { Text = valueString?.ToString() ?? "null" };
                    input.TextChanged += (sender, e) =>
                    {
                        BindInputToObject(input as TextBox, field.Key, Obj);
                        storeBack?.Invoke();
                    };

                }
                else if (field.Value.ValueType == typeof(bool))
                {
                    // Click writes the checked state through reflection; bool rows take no hooks
                    // or mask.
                    var value = Convert.ChangeType(field.Value.Value, type);
                    input = new CheckBox() { Checked = (bool)value };
                    input.Click += (sender, e) =>
                    {
                        Obj.GetType().GetField(field.Key).SetValue(Obj, (input as CheckBox).Checked);
                        storeBack?.Invoke();
                    };

                }
                else
                {
                    // Every other field type, nested classes and structs included, opens its own
                    // fields in a new split on the right.
                    input = new Button() { Text = field.Key + " -->" };
                    input.Click += (sender, e) =>
                    {
                        while (rightPanel.Controls.Count > 0) rightPanel.Controls[0].Dispose();
                        var allFields = GetFields(Obj);
                        var valueObjectMapped = allFields[field.Key];
                        var value = valueObjectMapped.Value;
                        var split = CreatePanel();
                        rightPanel.Controls.Add(split);


                        if (valueObjectMapped.Value == null)
                        {
                            //if there is no object, we need to create it


                            var newValue = Activator.CreateInstance(type);
                            var fieldInConfig = Obj.GetType().GetField(field.Key);
                            var underlyingType = Nullable.GetUnderlyingType(valueObjectMapped.ValueType) ?? valueObjectMapped.ValueType;

                            var safeVal = newValue == null ? null : Convert.ChangeType(newValue, underlyingType);

                            fieldInConfig.SetValue(Obj, safeVal);
                            storeBack?.Invoke();
                            value = newValue;
                        }

                        var info = value ?? Activator.CreateInstance(type);


                        // A struct arrives as a boxed copy, so each edit of it is stored back into
                        // this field, and on up through any struct that holds it.
                        ParseObject(info, split.Panel1, split.Panel2, false, !type.IsValueType ? (Action)null : () =>
                        {
                            // Store the edited box into this field, then pass the change on to
                            // this object's own parent.
                            Obj.GetType().GetField(field.Key).SetValue(Obj, info);
                            storeBack?.Invoke();
                        });


                    };
                    label = null;
                }






                // Text boxes start at 200 pixels, Width replaces that, then MinWidth and MaxWidth
                // clamp in turn. Width 50 with MinWidth 80 gives 80, and MaxWidth 60 alone gives
                // 60.
                if (input is TextBox) input.Width = 200;
                if (propWidth.HasValue) input.Width = propWidth.Value;
                if (propMinWidth.HasValue) input.Width = Math.Max(input.Width, propMinWidth.Value);
                if (propMaxWidth.HasValue) input.Width = Math.Min(input.Width, propMaxWidth.Value);
                if (!isList)
                {
                    // Rows stack 30 pixels apart from Top 10. Left 60 holds only until
                    // ResizeInputs moves the inputs.
                    input.Top = 10 + index * 30;
                    input.Left = 60;
                    leftPanel.Controls.Add(input);
                    inputs.Add(input);

                    if (label != null)
                    {
                        label.Top = input.Top;
                        label.Left = 10;
                        leftPanel.Controls.Add(label);
                        labels.Add(label as Label);
                    }
                }
                index++;


            }
            // Labels at Left 10 whose widest text is 70 pixels end at 80, so inputs start at 90.
            // With no labels, inputs start at 20.
            int leftSide = labels.Count > 0 ? this.ResizeLabels(labels) : 10;
            if (inputs.Count > 0) this.ResizeInputs(inputs, leftSide + 10);
            // Fits this panel and its parent splitter, then Resize refits the whole chain from the
            // root.
            this.ResizePanel(leftPanel);
            this.Resize();

            if (isList)
            {
                if (listBoxOptional.Items.Count > 0)
                {
                    listBoxOptional.SelectedIndex = 0;
                }
            }




        }

        /// <summary>
        /// Reads, by name, the private delegate field behind a field-like event and calls each
        /// handler with eventParams.
        /// </summary>
        public static void FireEvent(object onMe, string invokeMe, params object[] eventParams)
        {
            var eventDel = (MulticastDelegate)onMe.GetType()
                .GetField(invokeMe, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(onMe);

            var delegates = eventDel.GetInvocationList();

            // Invoke each subscribed handler individually.
            foreach (var del in delegates)
            {
                // Method.Invoke wraps a handler's exception in TargetInvocationException, and the
                // handlers after it then do not run.
                del.Method.Invoke(del.Target, eventParams);
            }
        }
        /// <summary>
        /// Buttons and check boxes get the width of the widest text among all inputs, text boxes
        /// included, and every input moves to leftSide. Max throws on an empty list, so the caller
        /// checks Count first.
        /// </summary>
        public void ResizeInputs(List<Control> inputs, int leftSide = 0)
        {
            var maxX = inputs.Max(o => TextRenderer.MeasureText(o.Text, o.Font).Width);
            foreach (var input in inputs)
            {
                if (!(input is TextBox)) input.Width = maxX;
                input.Left = leftSide;
            }
        }
        /// <summary>
        /// Sets every label to the widest text and returns the first label's right edge, which
        /// matches the rest when all share Left 10. Max throws on an empty list.
        /// </summary>
        public int ResizeLabels(List<Label> labels)
        {
            var maxX = labels.Max(o => TextRenderer.MeasureText(o.Text, o.Font).Width);
            foreach (var l in labels)
                l.Width = maxX;

            return labels.FirstOrDefault()?.Right ?? 0;
        }
        /// <summary>
        /// Maps each public instance field name to its FieldInfo, its value as read now and its
        /// declared type.
        /// </summary>
        public static Dictionary<string, ObjectMapping> GetFields(object Obj)
        {
            return Obj.GetType().GetFields().Where(o => !o.IsStatic).ToDictionary(k => k.Name, v => new ObjectMapping(v, v.GetValue(Obj), v.FieldType));
        }
        /// <summary>
        /// The text null stores null and paints the box yellow. Other text goes through
        /// Convert.ChangeType, painting green on success and salmon on failure, with the field left
        /// unchanged. For an int field, 42 stores 42 while 4.2 fails.
        /// </summary>
        public static void BindInputToObject(TextBox Input, string Key, object BoundObject, string overrideText = null)
        {
            try
            {
                var txt = overrideText ?? Input.Text;
                if (txt == "null")
                {
                    txt = null;
                    Input.BackColor = Color.LightYellow;
                }
                var field = BoundObject.GetType().GetField(Key);
                if (field != null)
                {
                    // Nullable types are unwrapped because ChangeType cannot target Nullable<T>,
                    // so an int? field parses its text as int.
                    var underlyingType = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;

                    var safeVal = txt == null ? null : Convert.ChangeType(txt, underlyingType);

                    field.SetValue(BoundObject, safeVal);

                    if (txt != null) Input.BackColor = Color.LightGreen;
                }
            }
            catch (Exception ex)
            {
                Input.BackColor = Color.LightSalmon;



            }
        }
        public static SplitContainer CreatePanel()
        {
            SplitContainer split = new SplitContainer() { BackColor = SystemColors.ControlDark, Dock = DockStyle.Fill };



            split.Panel1.BackColor = SystemColors.Control;
            split.Panel2.BackColor = SystemColors.Control;
            return split;
        }


        /// <summary>
        /// Sets the panel width to the rightmost child edge, then sets the parent splitter's
        /// minimum and position to that plus 25: content ending at 230 gives 255. A parent that is
        /// not a SplitContainer, or a size it rejects, is ignored by the try.
        /// </summary>
        public void ResizePanel(Control leftPanel, bool recursive = false)
        {
            int right = 0;
            foreach (Control c in leftPanel.Controls)
            {
                if (right < c.Right) right = c.Right;

            }
            leftPanel.Width = right;
            try
            {
                var extraRoom = 25; // add extra room for the splitter
                (leftPanel.Parent as SplitContainer).Panel1MinSize = right + extraRoom;
                (leftPanel.Parent as SplitContainer).SplitterDistance = right + extraRoom;
            }
            catch (Exception ex) { }


            // Follows each SplitContainer in the parent's right panel, so one call from the root
            // fits every level.
            if (recursive)
            {
                foreach (var c in (leftPanel.Parent as SplitContainer).Panel2.Controls)
                    if (c is SplitContainer)
                        ResizePanel((c as SplitContainer).Panel1, recursive);
            }
        }

        /// <summary>
        /// Adds Panel1MinSize down the chain, taking the first SplitContainer in each right panel:
        /// levels of 255, 180 and 120 total 555.
        /// </summary>
        public int GetTotalWidth(SplitContainer Root)
        {
            foreach (var con in Root.Panel2.Controls)
            {
                if (con is SplitContainer)
                    return Root.Panel1MinSize + GetTotalWidth(con as SplitContainer);
            }

            return Root.Panel1MinSize;
        }

        private void ConfigurationEditor_ResizeEnd(object sender, EventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// When the fitted total plus 100 exceeds the host panel, RootSplit takes that width and
        /// drops its right anchor so the AutoScroll host scrolls. Otherwise it fills the host less
        /// 2 pixels.
        /// </summary>
        public void Resize()
        {
            this.BeginControlUpdate();
            ResizePanel(RootSplit.Panel1, true);
            var totalWidth = GetTotalWidth(RootSplit) + 100;

            if (totalWidth > RootSplit.Parent.Width)
            {
                this.RootSplit.Width = totalWidth;
                this.RootSplit.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            }
            else
            {
                this.RootSplit.Width = this.RootSplit.Parent.Width - 2;
                this.RootSplit.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }

            this.RootSplit.Dock = DockStyle.None;

            // Places the empty label past RootSplit's right edge, extending the host panel's
            // scroll area.
            this.resizeHelper.Left = RootSplit.Right + RootSplit.Left;

            // Runs again because changing RootSplit's width can move the splitters set by the
            // first pass.
            ResizePanel(RootSplit.Panel1, true);
            this.EndControlUpdate();
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (this.OnSave != null)

            {
                OnSave(this.Config, e);
            }
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationEditor));
            this.RootSplit = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.resizeHelper = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.RootSplit)).BeginInit();
            this.RootSplit.SuspendLayout();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // RootSplit
            // 
            this.RootSplit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.RootSplit.BackColor = System.Drawing.SystemColors.ControlDark;
            this.RootSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.RootSplit.Location = new System.Drawing.Point(1, 1);
            this.RootSplit.Name = "RootSplit";
            // 
            // RootSplit.Panel1
            // 
            this.RootSplit.Panel1.AutoScroll = true;
            this.RootSplit.Panel1.BackColor = System.Drawing.SystemColors.Control;
            // 
            // RootSplit.Panel2
            // 
            this.RootSplit.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.RootSplit.Size = new System.Drawing.Size(973, 441);
            this.RootSplit.SplitterDistance = 308;
            this.RootSplit.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.resizeHelper);
            this.panel1.Controls.Add(this.RootSplit);
            this.panel1.Location = new System.Drawing.Point(0, 23);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(977, 445);
            this.panel1.TabIndex = 1;
            // 
            // resizeHelper
            // 
            this.resizeHelper.AutoSize = true;
            this.resizeHelper.Location = new System.Drawing.Point(937, 13);
            this.resizeHelper.Name = "resizeHelper";
            this.resizeHelper.Size = new System.Drawing.Size(0, 13);
            this.resizeHelper.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(977, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(50, 22);
            this.toolStripButton1.Text = "💾 Save";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // ConfigurationEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(977, 470);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigurationEditor";
            this.Text = "Config Editor";
            this.ResizeEnd += new System.EventHandler(this.ConfigurationEditor_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this.RootSplit)).EndInit();
            this.RootSplit.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        public System.Windows.Forms.SplitContainer RootSplit;
        public System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Label resizeHelper;
        public System.Windows.Forms.ToolStrip toolStrip1;
        public System.Windows.Forms.ToolStripButton toolStripButton1;
    }

    /// <summary>
    /// ValueType is the declared field type, not the runtime type of Value. ParseObject picks the
    /// editor by declaration, so a field declared object that holds a string gets a button.
    /// </summary>
    public class ObjectMapping
    {
        public FieldInfo Field;
        public object Value;
        public System.Type ValueType;

        public ObjectMapping(FieldInfo field, object value, Type valuetype)
        {
            Field = field;
            Value = value;
            ValueType = valuetype;
        }
    }

    /// <summary>
    /// Per-field options read through GetField. Hidden drops the row, Mask only affects string
    /// rows, and PreProcess and PostProcess name entries in the editor's hook dictionaries.
    /// </summary>
    public class ConfigEditorAttribute : Attribute
    {
        public bool Hidden { get; set; } = false;
        public bool Mask { get; set; } = false;

        public string PreProcess { get; set; }

        public string PostProcess { get; set; }
        public int Width { get; set; }

        public int MinWidth { get; set; }

        public int MaxWidth { get; set; }


    }

}
