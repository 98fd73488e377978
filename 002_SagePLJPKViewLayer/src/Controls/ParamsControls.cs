/*
 * Builds the field groups of the JPK parameters dialog in code. Each subclass adds labelled
 * editors through AddField, which binds an editor property two-way to a named property of the data
 * context the control inherits. The same groups can therefore be combined freely in one dialog.
 * Only SelectDeclarationControl sets its own data context. The period pickers take their items
 * from the context's Periods property and carry fixed names.
 */
using DevExpress.Xpf.Editors;
using Sage.PL.JPK.ApplicationLayer.Interface;
using Sage.PL.JPK.ViewLayer.Forms;
using Sage.PL.JPK.ViewLayer.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Sage.PL.JPK.ViewLayer.Controls
{
    /// <summary>
    /// An inner control of the parameters dialog: labelled editors bound to properties of the dialog's
    /// JpkParamsViewModel, which they take from the data context.
    /// </summary>
    public abstract class ParamsFieldsControl : UserControl
    {
        /// <summary>
        /// Fields stack vertically in the order they are added.
        /// </summary>
        private readonly StackPanel panel = new StackPanel();

        protected ParamsFieldsControl()
        {
            Content = panel;
        }

        protected void AddField(string label, FrameworkElement editor, DependencyProperty property, string path)
        {
            // Two-way, so edits reach the view model; the path is resolved against the inherited
            // DataContext, and a path the context lacks leaves the editor empty without an
            // exception.
            editor.SetBinding(property, new Binding(path) { Mode = BindingMode.TwoWay });
            // The label goes in before its editor, so it appears above it.
            panel.Children.Add(new Label { Content = label });
            panel.Children.Add(editor);
        }

        protected void AddPeriod(string label, string path, string name)
        {
            // Periods show as year and month (yyyy-MM); the selected item itself, not its text, is
            // bound to path.
            var combo = new ComboBoxEdit { Name = name, ItemStringFormat = "yyyy-MM" };
            combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Periods"));
            AddField(label, combo, Selector.SelectedItemProperty, path);
        }
    }

    public class DateTypeControl : ParamsFieldsControl
    {
        public DateTypeControl() { AddField("Według daty operacji", new CheckBox(), ToggleButton.IsCheckedProperty, "ByOperationDate"); }
    }

    public class DateControl : ParamsFieldsControl
    {
        public DateControl() { AddField("Data", new DatePicker(), DatePicker.SelectedDateProperty, "Date"); }
    }

    public class CorrectionControl : ParamsFieldsControl
    {
        public CorrectionControl() { AddField("Korekta", new CheckBox(), ToggleButton.IsCheckedProperty, "IsCorrection"); }
    }

    public class CorrectionSequenceControl : ParamsFieldsControl
    {
        public CorrectionSequenceControl()
        {
            AddField("Korekta", new CheckBox(), ToggleButton.IsCheckedProperty, "IsCorrection");
            // Binds the same IsCorrection path as CorrectionControl and adds the correction
            // number.
            AddField("Numer korekty", new TextEdit(), TextBox.TextProperty, "CorrectionNumber");
        }
    }

    public class InventoryControl : ParamsFieldsControl
    {
        public InventoryControl() { AddField("Numer spisu", new TextEdit(), TextBox.TextProperty, "InventoryNumber"); }
    }

    /// <summary>The period's start is named cbeStartPeriod: choosing it rebuilds the dialog.</summary>
    public class DatePeriodsControl : ParamsFieldsControl
    {
        public DatePeriodsControl()
        {
            AddPeriod("Od okresu", "StartPeriod", "cbeStartPeriod");
            AddPeriod("Do okresu", "EndPeriod", "cbeEndPeriod");
        }
    }

    public class DatePeriodControl : ParamsFieldsControl
    {
        /// <summary>
        /// Shares the name cbeStartPeriod and the StartPeriod path with the start of
        /// DatePeriodsControl, so its single period is stored as the start period and found under
        /// the same name.
        /// </summary>
        public DatePeriodControl() { AddPeriod("Okres", "StartPeriod", "cbeStartPeriod"); }
    }

    public class DataBufferControl : ParamsFieldsControl
    {
        public DataBufferControl() { AddField("Uwzględnij dokumenty z bufora", new CheckBox(), ToggleButton.IsCheckedProperty, "IncludeBuffer"); }
    }

    /// <summary>The declaration the report goes with.</summary>
    public class SelectDeclarationControl : ParamsFieldsControl
    {
        public SelectDeclarationControl(JpkParamsViewModel viewModel)
        {
            // Takes its view model directly instead of inheriting it; the items are all values of
            // ReportTypeToShow.
            DataContext = viewModel;
            AddField("Deklaracja", new ComboBoxEdit { ItemsSource = Enum.GetValues(typeof(ApplicationLayer.Domain.ReportTypeToShow)) },
                Selector.SelectedItemProperty, "ReportTypeToShow");
        }
    }

    public class EvidenceDataControl : ParamsFieldsControl
    {
        public EvidenceDataControl()
        {
            // Shows each item's Text and binds its Value, so IdentifierType receives a
            // TaxIdentifierType rather than the item.
            var identifierTypes = new[] { new IdentifierTypeItem("NIP", TaxIdentifierType.NIP), new IdentifierTypeItem("PESEL", TaxIdentifierType.PESEL) };
            AddField("Identyfikator podatkowy", new ComboBoxEdit { ItemsSource = identifierTypes.ToList(), DisplayMember = "Text", SelectedValuePath = "Value" },
                Selector.SelectedValueProperty, "IdentifierType");
            AddField("Kod urzędu skarbowego", new TextEdit(), TextBox.TextProperty, "TaxOfficeCode");
        }
    }

    public class NaturalPersonControl : ParamsFieldsControl
    {
        public NaturalPersonControl()
        {
            AddField("Imię", new TextEdit(), TextBox.TextProperty, "FirstName");
            AddField("Nazwisko", new TextEdit(), TextBox.TextProperty, "LastName");
            AddField("Data urodzenia", new DatePicker(), DatePicker.SelectedDateProperty, "BirthDate");
        }
    }

    public class TelephoneAndEmailControl : ParamsFieldsControl
    {
        public TelephoneAndEmailControl()
        {
            AddField("Telefon", new TextEdit(), TextBox.TextProperty, "Phone");
            AddField("E-mail", new TextEdit(), TextBox.TextProperty, "Email");
        }
    }

    public class AccountancyAccountControl : ParamsFieldsControl
    {
        public AccountancyAccountControl() { AddField("Konto księgowe", new TextEdit(), TextBox.TextProperty, "AccountancyAccount"); }
    }

    public class BankAccountNumberControl : ParamsFieldsControl
    {
        public BankAccountNumberControl() { AddField("Numer rachunku bankowego", new TextEdit(), TextBox.TextProperty, "BankAccountNumber"); }
    }
}
