/*
 * Sets up a demo window whose view model holds a list of products, a view over that list, and a
 * set of product choices. The constructor sets the view model as DataContext and then adds one
 * sample product, which reaches the view because Items raises collection change notifications.
 */
using DynamicData;
using DynamicData.Binding;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfApp1
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewmodel = new MainWindowViewmodel();

            DataContext = viewmodel;

            viewmodel.Items.Add( new Product() { ProductName = "Product1", Price = 10, Description = "Product 1", Product1Field = "Test1" });

        }

        /// <summary>
        /// Each record re-sorts itself as it is initialized, so new records take their place under
        /// the grid's current sort.
        /// </summary>
        private void OnInitializeRecord(Object sender, InitializeRecordEventArgs e)
        {
            e.Record.RefreshSortPosition();
        }
    }

    public class MainWindowViewmodel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ItemsView wraps this same collection, so items added here show up in the view.
        /// </summary>
        public ObservableCollectionExtended<Product> Items { get; } = new ObservableCollectionExtended<Product>();

        /// <summary>
        /// Each pair holds a display text and the same text without the space.
        /// </summary>
        public ObservableCollection<Tuple<String, String>> EnabledProducts { get; } = new ObservableCollection<Tuple<String, String>>()
        {
             new Tuple<string, string>("Product 1", "Product1"),
             new Tuple<string, string>("Product 2", "Product2"),
             new Tuple<string, string>("Product 3", "Product3"),
        };

        public ListCollectionView ItemsView { get; }

        public MainWindowViewmodel()
        {

            ItemsView = new ListCollectionView(Items);
        }
    }

    public class Product
    {
        public String ProductName { get; set; }
        public Decimal Price { get; set; }
        public String Description { get; set; }
        public String Product1Field { get; set; }
        public String Product2Field { get; set; }
        public String Product3Field { get; set; }
        /// <summary>
        /// Each product creates its own collection, so changing one product's list affects neither
        /// other products nor the view model's list.
        /// </summary>
        public ObservableCollection<Tuple<String, String>> EnabledProducts { get; } = new ObservableCollection<Tuple<String, String>>()
        {
             new Tuple<string, string>("Product 1", "Product1"),
             new Tuple<string, string>("Product 2", "Product2"),
             new Tuple<string, string>("Product 3", "Product3"),
        };
    }

}
