using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Controls;
using fr.lanbelio.driver;
using static privoto.ResultSetter;

namespace privoto
{
    class ResultSetter
    {
        /// <summary>
        /// With this prefix, a field named Status maps to the widget named "result_Status_TextBox";
        /// see FindTextBoxById.
        /// </summary>
        public const string DEFAULT_PREFIX = "result_";
        public const string TEST_CONNECTION_RESULT_PREFIX = "test_connection_result_";

        private readonly MainWindow mainWindow;
        private readonly string prefix;

        public ResultSetter(MainWindow mainWindow, string prefix = DEFAULT_PREFIX)
        {
            this.mainWindow = mainWindow;
            this.prefix = prefix;
        }

        /// <summary>
        /// Records are created on demand and never removed, so the map also holds an entry for
        /// every field the walk has seen, even fields with no settings.
        /// </summary>
        private readonly Dictionary<string, FieldMetadata> fieldMetadataMap = new Dictionary<string, FieldMetadata>();
        public FieldMetadata GetFieldMetadata(string fieldName)
        {
            if (fieldMetadataMap.ContainsKey(fieldName))
            {
                return fieldMetadataMap[fieldName];
            }

            FieldMetadata fieldMetadata = new FieldMetadata(this, fieldName);
            fieldMetadataMap[fieldName] = fieldMetadata;
            return fieldMetadata;
        }

        /// <summary>
        /// Fails loudly instead of returning null, so a field without a matching widget in the
        /// window surfaces as an exception during the walk.
        /// </summary>
        public T FindWidget<T>(string name)
        {
            object foundWidget = mainWindow.FindName(name);
            if (foundWidget == null)
            {
                throw new Exception("Widget not found: " + name);
            }

            if (foundWidget is T)
            {
                return (T) foundWidget;
            }

            throw new Exception("Widget is not a " + typeof(T).Name);
        }

        public TextBox FindTextBoxById(string textBoxId)
        {
            return FindWidget<TextBox>(prefix + textBoxId + "_TextBox");
        }

        /// <summary>
        /// Calls accumulate: each pre-processor is appended and they run in the order added.
        /// </summary>
        public ResultSetter WithPreProcessor(string fieldName, Action<object, FieldInfo, FieldMetadata> preProcessor)
        {
            GetFieldMetadata(fieldName).AddPreProcessor(preProcessor);
            return this;
        }

        public ResultSetter WithPostProcessor(string fieldName, Action<object, FieldInfo, FieldMetadata> postProcessor)
        {
            GetFieldMetadata(fieldName).AddPostProcessor(postProcessor);
            return this;
        }

        /// <summary>
        /// postProcessor0 runs before postProcessor1 for the field.
        /// </summary>
        public ResultSetter WithPostProcessor(string fieldName, Action<object, FieldInfo, FieldMetadata> postProcessor0, Action<object, FieldInfo, FieldMetadata> postProcessor1)
        {
            FieldMetadata fieldMetadata = GetFieldMetadata(fieldName);
            fieldMetadata.AddPostProcessor(postProcessor0);
            fieldMetadata.AddPostProcessor(postProcessor1);
            return this;
        }

        /// <summary>
        /// The flag does not create the named field's own value when it is null; it only makes null
        /// class members below an existing value get created during the recursive walk.
        /// </summary>
        public ResultSetter WithInitializedClassMembers(string fieldName)
        {
            GetFieldMetadata(fieldName).initNullClassMembers = true;
            return this;
        }

        public ResultSetter Skip(string fieldName)
        {
            GetFieldMetadata(fieldName).skip = true;
            return this;
        }

        /// <summary>
        /// Passing false turns append mode off again for later calls.
        /// </summary>
        public ResultSetter WithAppend(string fieldName, bool append = true)
        {
            GetFieldMetadata(fieldName).append = append;
            return this;
        }

        internal class FieldMetadata
        {
            private readonly ResultSetter resultSetter;
            private readonly string fieldName;
            public bool append;
            public bool skip;
            /// <summary>
            /// Both lists stay null until the first Add, which is why ProcessResultObject checks
            /// them for null before looping.
            /// </summary>
            public List<Action<object, FieldInfo, FieldMetadata>> preProcessors;
            public List<Action<object, FieldInfo, FieldMetadata>> postProcessors;
            public bool initNullClassMembers;

            public FieldMetadata(ResultSetter resultSetter, string fieldName)
            {
                this.resultSetter = resultSetter;
                this.fieldName = fieldName;
            }

            public void AddPreProcessor(Action<object, FieldInfo, FieldMetadata> preProcessor)
            {
                if (preProcessors == null)
                {
                    preProcessors = new List<Action<object, FieldInfo, FieldMetadata>>();
                }

                preProcessors.Add(preProcessor);
            }

            public void AddPostProcessor(Action<object, FieldInfo, FieldMetadata> postProcessor)
            {
                if (postProcessors == null)
                {
                    postProcessors = new List<Action<object, FieldInfo, FieldMetadata>>();
                }

                postProcessors.Add(postProcessor);
            }

            /// <summary>
            /// The widget is looked up again on every call rather than cached.
            /// </summary>
            public TextBox GetTextBox()
            {
                return resultSetter.FindTextBoxById(fieldName);
            }
        }

        /// <summary>
        /// Recurses depth-first through the object, applying mainProcessor to leaf fields;
        /// initNullClasses controls whether null class members are replaced by blank instances so
        /// their leaf text boxes are still reached.
        /// </summary>
        private void ProcessResultObject(object resultObject, Action<object, FieldInfo, FieldMetadata> mainProcessor, bool initNullClasses)
        {
            foreach (FieldInfo field in resultObject.GetType().GetFields())
            {
                Type fieldType = field.FieldType;
                FieldMetadata fieldMetadata = GetFieldMetadata(field.Name);

                // A skipped field is left before its type is looked at, so a skipped class member
                // is not walked and a skipped unsupported type does not throw.
                if (fieldMetadata.skip)
                {
                    continue;
                }

                // Only these kinds reach the text boxes; a struct such as decimal, DateTime or
                // int? is neither primitive nor a class and falls to the exception below.
                if (fieldType == typeof(string) || fieldType.IsPrimitive || fieldType.IsEnum)
                {
                    if (fieldMetadata.preProcessors != null)
                    {
                        foreach (Action<object, FieldInfo, FieldMetadata> preProcessor in fieldMetadata.preProcessors)
                        {
                            preProcessor(resultObject, field, fieldMetadata);
                        }
                    }

                    // The main action runs between the processors, so a pre-processor can change
                    // the metadata (for example set append) before the value is written.
                    mainProcessor(resultObject, field, fieldMetadata);

                    if (fieldMetadata.postProcessors != null)
                    {
                        foreach (Action<object, FieldInfo, FieldMetadata> postProcessor in fieldMetadata.postProcessors)
                        {
                            postProcessor(resultObject, field, fieldMetadata);
                        }
                    }
                }
                else if (fieldType.IsClass)
                {
                    object classMemberValue = field.GetValue(resultObject);
                    if (classMemberValue == null && initNullClasses)
                    {
                        // The blank instance is built without running constructors or field
                        // initializers, so its string fields are null and its class fields are
                        // null; it is also not stored back into the parent field.
                        classMemberValue = FormatterServices.GetUninitializedObject(fieldType);
                    }
                    if (classMemberValue != null)
                    {
                        // Once initNullClasses is true it stays true for the whole subtree below
                        // this field.
                        ProcessResultObject(classMemberValue, mainProcessor, initNullClasses || fieldMetadata.initNullClassMembers);
                    }
                }
                else
                {
                    throw new NotImplementedException("Given type is not supported: [" + fieldType.FullName + "].");
                }
            }
        }

        /// <summary>
        /// A null argument clears every text box for T's shape, since there is no object to read
        /// values from.
        /// </summary>
        public ResultSetter SetOrClearResultObject<T>(T resultObject) where T : new()
        {
            // For a value type T this is never true.
            if (resultObject == null)
            {
                Clear<T>();
            }
            else
            {
                SetResultObject(resultObject);
            }

            return this;
        }

        /// <summary>
        /// A null object is ignored and leaves the text boxes unchanged.
        /// </summary>
        public ResultSetter SetResultObject(object resultObject, bool initNullClasses = false)
        {
            if (resultObject != null)
            {
                ProcessResultObject(resultObject, ActionFieldToTextBox, initNullClasses);
            }

            return this;
        }

        /// <summary>
        /// A fresh T is walked with initNullClasses set, so every nested leaf is reached and
        /// cleared even where new T() leaves class members null; pre- and post-processors run here
        /// too.
        /// </summary>
        public ResultSetter Clear<T>() where T : new()
        {
            object emptyResultObject = new T();
            ProcessResultObject(emptyResultObject, ActionFieldClear, true);
            return this;
        }

        /// <summary>
        /// Same walk as Clear, but each leaf box gets the not-applicable marker and is disabled.
        /// </summary>
        public ResultSetter NotApplicable<T>() where T : new()
        {
            object emptyResultObject = new T();
            ProcessResultObject(emptyResultObject, ActionFieldNotApplicable, true);
            return this;
        }

        public static ResultSetter Of(MainWindow mainWindow, string prefix = DEFAULT_PREFIX)
        {
            return new ResultSetter(mainWindow, prefix);
        }

        /// <summary>
        /// A null value shows DriverHelper.nullStringTextMarker; in append mode the text is
        /// concatenated with no separator, so a box holding "A" and a value of 5 ends up as "A5".
        /// </summary>
        void ActionFieldToTextBox(object resultObject, FieldInfo field, FieldMetadata fieldMetadata)
        {
            object fieldValue = field.GetValue(resultObject);
            TextBox textBox = fieldMetadata.GetTextBox();
            if (!fieldMetadata.append)
            {
                textBox.Text = fieldValue != null ? fieldValue.ToString() : DriverHelper.nullStringTextMarker;
            }
            else
            {
                textBox.Text += fieldValue != null ? fieldValue.ToString() : DriverHelper.nullStringTextMarker;
            }
            // Boxes disabled by NotApplicable are re-enabled whenever a value is written.
            textBox.IsEnabled = true;
        }

        /// <summary>
        /// Field values are ignored; only the box is emptied and re-enabled.
        /// </summary>
        void ActionFieldClear(object resultObject, FieldInfo field, FieldMetadata fieldMetadata)
        {
            TextBox textBox = fieldMetadata.GetTextBox();
            textBox.Clear();
            textBox.IsEnabled = true;
        }

        void ActionFieldNotApplicable(object resultObject, FieldInfo field, FieldMetadata fieldMetadata)
        {
            TextBox textBox = fieldMetadata.GetTextBox();
            textBox.Text = DriverHelper.notApplicableTextMarker;
            textBox.IsEnabled = false;
        }

        /// <summary>
        /// Checks the field name itself, so it can be attached to any field and acts only on
        /// Status. The value's text is parsed case-sensitively, so a string or enum field works:
        /// "OK" colours the box green, while "ok" throws.
        /// </summary>
        public static void PostStatusManipulator(object resultObject, FieldInfo field, FieldMetadata fieldMetadata)
        {
            if (field.Name != "Status")
            {
                return;
            }

            object fieldValue = field.GetValue(resultObject);
            if (fieldValue == null)
            {
                return;
            }

            Status statusValue;
            if (!Enum.TryParse(fieldValue.ToString(), false, out statusValue))
            {
                throw new Exception("Failed to parse Status enum from text: [" + fieldValue + "]");
            }

            System.Windows.Media.Brush statusTextColor;
            switch (statusValue)
            {
                case Status.OK: statusTextColor = System.Windows.Media.Brushes.Green; break;
                case Status.NOK: statusTextColor = System.Windows.Media.Brushes.Red; break;
                case Status.Partial: statusTextColor = System.Windows.Media.Brushes.MediumOrchid; break;
                // Any other parsed Status value falls back to black.
                default: statusTextColor = System.Windows.Media.Brushes.Black; break;
            }

            fieldMetadata.GetTextBox().Foreground = statusTextColor;
        }

        /// <summary>
        /// Keeps the newest text in view, useful after append mode has grown the box.
        /// </summary>
        public static void PostScrollToEnd(object resultObject, FieldInfo field, FieldMetadata fieldMetadata)
        {
            fieldMetadata.GetTextBox().ScrollToEnd();
        }

        /// <summary>
        /// Pre-processor for receipt fields that, depending on the window's auto-clear check box,
        /// either empties the box or adds a timestamped separator and switches the field to append
        /// mode.
        /// </summary>
        public class PreReceiptManipulator
        {
            private readonly MainWindow mainWindow;
            public PreReceiptManipulator(MainWindow mainWindow)
            {
                this.mainWindow = mainWindow;
            }

            public void Apply(object resultObject, FieldInfo field, FieldMetadata fieldMetadata)
            {
                // A null IsChecked counts as unchecked.
                if (mainWindow.autoClearReceiptsCheckBox.IsChecked.GetValueOrDefault())
                {
                    fieldMetadata.GetTextBox().Clear();
                }
                else
                {
                    string receiptSeparator = DriverHelper.NewLine + "#### " + Common.getTimeStamp() + " ####" + DriverHelper.NewLine + DriverHelper.NewLine;
                    fieldMetadata.GetTextBox().AppendText(receiptSeparator);
                    // This sets append on the shared record, so it persists for later calls; when
                    // the box is later cleared instead, appending to the empty box behaves like
                    // replacing.
                    fieldMetadata.append = true;
                }
            }

            /// <summary>
            /// Returns the Apply method bound to a new instance, so the delegate keeps the window
            /// reference for reading the check box at run time.
            /// </summary>
            public static Action<object, FieldInfo, FieldMetadata> Of(MainWindow mainWindow)
            {
                return new PreReceiptManipulator(mainWindow).Apply;
            }
        }
    }
}
