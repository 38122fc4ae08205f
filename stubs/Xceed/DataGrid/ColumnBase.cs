// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): a column: the item property it shows, its title and whether it is shown.
using System.ComponentModel;

namespace Xceed.Wpf.DataGrid
{
    public abstract class ColumnBase : INotifyPropertyChanged
    {
        private string fieldName;
        private bool visible = true;
        private object title;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; OnPropertyChanged("FieldName"); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; OnPropertyChanged("Visible"); }
        }

        public object Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
