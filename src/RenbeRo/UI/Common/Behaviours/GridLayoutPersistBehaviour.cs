/*
 * Saves and restores the column and filter layout of an Infragistics data grid in an XML file
 * under LayoutPath. The file name comes from PanelName, optionally prefixed by the attached
 * Product value. Setting Product loads the matching file through the FileName setter, while
 * setting PanelName on an attached behaviour saves the current layout under the new name. Once
 * attached, moving a field or changing a record filter queues a save on the dispatcher, which
 * writes a temporary file and swaps it in with a backup copy.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Xml.Linq;

namespace RenbeRo.UI.Common.Behaviours
{
    public class GridLayoutPersistBehaviour : Behavior<DataPresenterBase>
    {
        /// <summary>
        /// Stays null until a non-empty PanelName is set.
        /// </summary>
        private string panelName;
        /// <summary>
        /// Written directly by the PanelName setter, which skips the load that the FileName setter
        /// would do.
        /// </summary>
        private string fileName;

        public string PanelName
        {
            get => panelName;
            set
            {
                // Null, empty or unchanged names are ignored, so a name once set can't be cleared.
                // With panel "Orders" the file becomes "Grid.Orders.xml", with no Product prefix
                // and no invalid-character replacement.
                if (panelName != value && !String.IsNullOrEmpty(value))
                {
                    panelName = value;
                    fileName = String.Format("Grid.{0}.xml", PanelName);
                    // Before attaching there is no grid to read from, so only the name is stored.
                    if (AssociatedObject != null)
                        SaveLayout(FileName);
                }
            }
        }

        /// <summary>
        /// Static and settable, so one value is shared by every instance; loads and saves combine
        /// it with the file name at the time they run.
        /// </summary>
        public static String LayoutPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Specifies the product 
        /// </summary>
        public static readonly DependencyProperty ProductProperty =
            DependencyProperty.RegisterAttached(nameof(Product),
                typeof(String),
                typeof(GridLayoutPersistBehaviour),
                new PropertyMetadata(String.Empty, OnProductChanged));

        public static String GetProduct( DependencyObject obj)
        {
            return (String)obj.GetValue(ProductProperty);
        }

        public static void SetProduct( DependencyObject obj, String value)
        {
            obj.SetValue(ProductProperty, value);
        }

        public String Product
        {
            get => GetProduct(this);
            set => SetProduct(this, value);
        }

        private static void OnProductChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast assumes the property was set on a behaviour instance, not on another
            // element.
            GridLayoutPersistBehaviour behaviour = (GridLayoutPersistBehaviour)d;

            // With PanelName "Orders" and product "Product1" this gives "Product1Grid.Orders.xml";
            // each invalid file name character in the panel name is replaced by a dot.
            String baseFileName = String.Format("{1}Grid.{0}.xml",
                String.Join(".", behaviour.PanelName.Split(Path.GetInvalidFileNameChars())),
                e.NewValue);

            // An empty product leaves the current file untouched, and an unchanged name does not
            // reload.
            if (!String.IsNullOrEmpty((String)e.NewValue) && baseFileName != behaviour.FileName)
            {
                behaviour.FileName = baseFileName;
            }

        }

        /// <summary>
        /// Handles changes of the FileName property
        /// and loads layout from the given file. Called only if value changes.
        /// </summary>
        protected String FileName
        {
            get => fileName;

            set
            {
                // Assigning the same name again does not reload the file.
                if (fileName != value)
                {
                    fileName = value;
                    LoadLayout(fileName);
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // Each handler reads FileName when the event fires, so a later Product change
            // redirects the saves that follow.
            AssociatedObject.FieldPositionChanged += (o, e) => SaveLayout(FileName);

            AssociatedObject.RecordFilterChanged += (o, e) => SaveLayout(FileName);

        }


        protected void LoadLayout(String fileName)
        {
            try
            {
                String filePath = Path.Combine(LayoutPath, fileName);

                // A missing file is not an error: the grid keeps its current layout.
                if (File.Exists(filePath))
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        AssociatedObject.LoadCustomizations(stream);
                    }
                }

            }
            catch (Exception ex)
            {
                // Read or parse errors only go to debug output, so a bad file leaves the grid as
                // it was.
                System.Diagnostics.Debug.WriteLine(String.Format("Error loading layout {0}", ex.Message));
            }
        }

        protected void SaveLayout(String fileName)
        {
            try
            {
                // The save is queued on the dispatcher, so the queued work has its own try: the
                // surrounding one does not catch what it throws.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // A grid not yet loaded or measured has no settled layout, so the save is
                        // skipped instead of writing a half-built one.
                        if (AssociatedObject.IsLoaded && AssociatedObject.IsMeasureValid)
                        {
                            String finalPath = Path.Combine(LayoutPath, fileName);
                            // For "Product1Grid.Orders.xml" these are "Product1Grid.Orders.tmp"
                            // and "Product1Grid.Orders.bak"; writing the temp file first means an
                            // interrupted write never truncates the saved layout.
                            String tempPath = Path.ChangeExtension(finalPath, ".tmp");
                            String backPath = Path.ChangeExtension(finalPath, ".bak");
                            File.WriteAllText(tempPath, RemoveAdditionalLayouts(AssociatedObject));
                            ReplaceWithRetry(tempPath, finalPath, backPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(String.Format("Error saving layout {0}", ex.Message));
                    }
                }));


            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(String.Format("Error saving layout {0}", ex.Message));
            }
        }

        private static String RemoveAdditionalLayouts(DataPresenterBase grid)
        {
            String customizations = grid.SaveCustomizations();

            XElement xml = XElement.Parse(customizations);
            // With three field layouts, the two after the first under fieldLayouts are removed;
            // with one or none the XML is returned unchanged apart from formatting.
            if (xml.Descendants("fieldLayout").Count() > 1)
                xml.Descendants("fieldLayouts").Elements("fieldLayout").First().ElementsAfterSelf().Remove();

            return xml.ToString();
        }

        public static void ReplaceWithRetry(String sourceFileName, String destFileName, String bakFileName)
        {
            try
            {
                // File.Replace needs an existing target, so the first save copies instead, which
                // leaves the .tmp file in place.
                if (File.Exists(destFileName))
                    File.Replace(sourceFileName, destFileName, bakFileName, true);
                else
                    File.Copy(sourceFileName, destFileName);
            }
            catch (IOException)
            {
                // An IOException, such as the file being held open elsewhere, gets one more
                // attempt after 100 ms; if that also fails the exception goes to the caller.
                System.Threading.Thread.Sleep(100);
                if (File.Exists(destFileName))
                    File.Replace(sourceFileName, destFileName, bakFileName, true);
                else
                    File.Copy(sourceFileName, destFileName);
            }
        }
    }
}
