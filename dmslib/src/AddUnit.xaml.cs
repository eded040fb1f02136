/*
 * Dialog for one unit of measure in a UnitConverter. The mode sets which fields are editable. On
 * OK the input is checked, the unit is filled and added to the list unless editing, and the whole
 * list is saved to its file and the SQL table. ShowWindow then returns the edited unit through its
 * ref argument.
 */
using System.Globalization;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Adds a unit of measure (with a new physical size in AddSizeAndFirstUnit) or edits one; value in base
    /// unit = value * factor + offset. The unit table is then written to its file and to the SQL table.
    /// </summary>
    public partial class AddUnit : Window
    {
        /// <summary>
        /// AddSizeAndFirstUnit also edits the physical size; EditUnit keeps both size and name
        /// fixed.
        /// </summary>
        public enum AddUnitMode { AddSizeAndFirstUnit, AddUnit, EditUnit }

        UnitConverter uc;
        LngDictionary dictionary;
        AddUnitMode mode;
        UnitConverter.unitType unit;
        string connectionParameters, databaseName;

        public AddUnit(UnitConverter uc, LngDictionary dictionary, AddUnitMode mode, UnitConverter.unitType unit, string connectionParameters, string databaseName)
        {
            InitializeComponent();
            this.uc = uc;
            this.dictionary = dictionary;
            this.mode = mode;
            this.unit = unit;
            this.connectionParameters = connectionParameters;
            this.databaseName = databaseName;
            // Falls back to physicalSize when no user name was set.
            tbPhysicalSize.Text = unit.physicalSizeUser ?? unit.physicalSize;
            tbPhysicalSize.IsReadOnly = mode != AddUnitMode.AddSizeAndFirstUnit;
            tbName.Text = unit.name;
            tbName.IsReadOnly = mode == AddUnitMode.EditUnit;
            tbNameUser.Text = unit.nameUser;
            // Invariant culture always shows a decimal point, whatever the machine's culture.
            tbFactor.Text = unit.factor.ToString(CultureInfo.InvariantCulture);
            tbOffset.Text = unit.offset.ToString(CultureInfo.InvariantCulture);
            Title = dictionary.Translate("Unit");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        public bool ShowWindow(Window owner, ref UnitConverter.unitType unit)
        {
            if (owner != this) Owner = owner;
            if (ShowDialog() != true) return false;
            // The caller's variable receives the dialog's unit as filled in by btnOK_Click.
            unit = this.unit;
            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text.Trim(), size = tbPhysicalSize.Text.Trim();
            // A zero factor would map every value to the offset. Example: factor 2 and offset 3
            // turn 5 into 13 in the base unit.
            if (name == "" || size == "" || !ConvertDouble.TryConvertToDouble(tbFactor.Text, out double factor) || factor == 0
                || !ConvertDouble.TryConvertToDouble(tbOffset.Text, out double offset))
            {
                MessageBox.Show(this, dictionary.Translate("WrongValue"), dictionary.Translate("Warning!"));
                return;
            }
            // Edit mode skips this check; its name box is read-only, so the name cannot change.
            if (mode != AddUnitMode.EditUnit && uc.unitList.Exists(u => u.name == name))
            {
                MessageBox.Show(this, dictionary.Translate("AlreadyExists"), dictionary.Translate("Warning!"));
                return;
            }
            if (mode == AddUnitMode.AddSizeAndFirstUnit)
            {
                unit.physicalSize = size;
                unit.physicalSizeUser = size;
                // The first unit of a new size becomes its default in all three default flags.
                unit.isDefault = unit.isDefaultMetric = unit.isDefaultOilfield = true;
            }
            unit.name = name;
            // A blank user name falls back to the name.
            unit.nameUser = tbNameUser.Text.Trim() == "" ? name : tbNameUser.Text.Trim();
            unit.factor = factor;
            unit.offset = offset;
            // Edit mode does not add the unit again.
            if (mode != AddUnitMode.EditUnit) uc.unitList.Add(unit);
            // The file is written before the SQL table, and DialogResult is set only after both
            // calls return.
            uc.WriteUnitListToFile();
            uc.UpdateTableInSQL(connectionParameters, databaseName, "UnitConverter", uc.unitList);
            DialogResult = true;
        }
    }
}
