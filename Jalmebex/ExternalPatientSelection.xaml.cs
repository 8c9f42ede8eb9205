using System;
using System.Windows;
using ZenneLix;
using Jalmebex.Util;

namespace Jalmebex
{
    /// <summary>
    /// Interaction logic for ExternalPatientSelection.xaml
    /// </summary>
    public partial class ExternalPatientSelection : Window
    {
        /// <summary>
        /// The Result of the operator's Selection, will be null if nothing was selected
        /// </summary>
        internal ExternalPatientActionType SelectedAction { get; private set; }

        /// <summary>
        /// The ExtraData the User Provided when selecting an Action, depending on action type this will be null or filled.
        //  For example for the "Change Personal Id" option, this will contain the Id Provided by the user.
        /// </summary>
        internal PatientMatchingExtraData ProvidedExtraData { get; private set; }

        private Localizer localizer = new Localizer();

        public ExternalPatientSelection()
        {
            InitializeComponent();

            this.Title = localizer["emrSelectTitle"];

            if (Session.Instance.ExternalSystem is EMRSystem)
            {
                var emrSystem = (EMRSystem)Session.Instance.ExternalSystem;

                // Only an EMRSystem fills these texts. The patient texts below also need a stored
                // patient with the conflicting data, so otherwise labels and radio buttons stay
                // empty.
                this.labExternalInfo.Text = String.Format(localizer["emrSelectEMRPatientInfo"], emrSystem.ExternalPersonalId, emrSystem.ExternalName);
                if (emrSystem.InternalPatient != null)
                {
                    this.labInternalInfo.Text = String.Format(localizer["emrSelectJalmeBexPatientInfo"], emrSystem.InternalPatient.PersonalId, emrSystem.InternalPatient.Name);
                    this.labChangeId.Content = String.Format(localizer["emrSelectChangeId"], emrSystem.InternalPatient.Name);
                    this.rbOverwrite.Content = String.Format(localizer["emrSelectOverwrite"], emrSystem.InternalPatient.Name);
                }

            }
        }
            
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            //Check if a Radiobutton has been selected, if not display a message and abort confirmation.
            if (this.rbOverwrite.IsChecked != true && this.rbChangeId.IsChecked != true)
            {
                MessageBox.Show(localizer["emrSelectErrorSelectOne"]);
                return;
            }
            if (this.rbChangeId.IsChecked == true)
            {
                var newPersonalIdToSet = this.txtChangeId.Text;
                //To decide if the personal id entered is valid, we look into our database
                if (String.IsNullOrEmpty(newPersonalIdToSet)) {
                    MessageBox.Show(localizer["emrSelectErrorMissingId"]);
                    return;
                }
                // The new id must be non-empty and not already used by any stored patient. Either
                // failure leaves SelectedAction and ProvidedExtraData untouched.
                if (Session.Instance.Model.IsPatientPersonalIdUsed(newPersonalIdToSet) == true)
                {
                    MessageBox.Show(localizer["emrSelectErrorUsedId"]);
                    return;
                }
                
                // ProvidedExtraData is only created for ChangeId. Overwrite leaves it as it was.
                this.ProvidedExtraData = new PatientMatchingExtraData();
                this.ProvidedExtraData.NewPersonalIdForChangeId = this.txtChangeId.Text;
                this.SelectedAction = ExternalPatientActionType.ChangeId;
            }
            else if (this.rbOverwrite.IsChecked == true)
            {
                this.SelectedAction = ExternalPatientActionType.Overwrite;
            }

            // This should be unreachable, but just in case..
            if (this.SelectedAction == ExternalPatientActionType.None)
            {
                return;
            }
            this.Close();
        }

        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            // Quit always reports Quit, so callers can tell it apart from closing the window
            // another way.
            this.SelectedAction = ExternalPatientActionType.Quit;
            this.Close();
        }
    }
}
