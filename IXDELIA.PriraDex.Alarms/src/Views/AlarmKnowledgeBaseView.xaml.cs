/*
 * Code-behind for a WPF user control that loads its XAML layout and exposes a fixed in-memory list
 * of seven Id/Name/Age records as a public observable collection.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Alarms.Views
{
    /// <summary>
    /// AlarmKnowledgeBaseView.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmKnowledgeBaseView : UserControl
    {
        public AlarmKnowledgeBaseView()
        {
            // The Students initializer runs before this constructor body, so the list is already
            // filled when the XAML loads.
            InitializeComponent();
        }
        /// <summary>
        /// Id values repeat (three records share 1), so nothing here treats Id as a unique key.
        /// </summary>
        public ObservableCollection<Student> Students { get;  set; } = new ObservableCollection<Student>
        {
            new Student(){Id=1,Name="qq",Age=71},
            new Student(){Id=1,Name="wqq",Age=71},
            new Student(){Id=1,Name="eqq",Age=61},
            new Student(){Id=12,Name="rqq",Age=51},
            new Student(){Id=12,Name="tqq",Age=11},
            new Student(){Id=13,Name="yqq",Age=41},
            new Student(){Id=14,Name="uqq",Age=41},
        };

        /// <summary>
        /// It has no change notification, so editing a record's values raises no event; only adding
        /// to or removing from Students does.
        /// </summary>
        public class Student
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Age { get; set; }
        }
    }
}
