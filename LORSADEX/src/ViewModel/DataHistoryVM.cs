/*
 * Backs the History data page: it reads and writes the notes of the current study's history record
 * and exposes the history configuration from global settings. Its controller is stored in the
 * shared base slot, and it registers no commands or key bindings.
 */
using System.Windows;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.View;
using lorsadex.data;
using lorsadex.data.study;
using lorsadex.data.config;

namespace lorsadex.ViewModel
{
    public class DataHistoryVM : DataBaseVM
    {
        private DataHistoryView dataHistoryView;

        public DataHistoryVM(PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
        }

        public DataHistoryController DataHistoryController
        {
            // The setter stores into the base slot, so DataBaseController and this property always
            // refer to the same object.
            get { return DataBaseController as DataHistoryController; }
            set { DataBaseController = value; }
        }

        public DataHistoryView DataHistoryView
        {
            get { return dataHistoryView; }
            set
            {
                SetProperty(ref dataHistoryView, value, "DataHistoryView");
            }
        }

        private void CreateCommands()
        {
        }

        public override string ViewName
        {
            get => "History";
        }

        public override CNotes Notes
        {
            // Both Study and History must exist; otherwise reads give null and writes are silently
            // dropped, so notes set before a study is loaded are lost.
            get => ((Model.Study != null) && (Model.Study.History != null)) ? Model.Study.History.Notes : null;
            set { if ((Model.Study != null) && (Model.Study.History != null)) Model.Study.History.Notes = value; }
        }

        public override eNotesGroup NotesGroup 
        {
            get { return eNotesGroup.History; }
        }

        /// <summary>
        /// Read live from global settings on each access rather than cached, so changes to the
        /// settings object are seen immediately.
        /// </summary>
        public CConfigHistory ConfigHistory { get => CGlobalsLORSADEX.ConfigSettings.ConfigHistory; }
    }
}
