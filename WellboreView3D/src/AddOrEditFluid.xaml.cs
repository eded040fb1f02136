/*
 * Lets the user edit one fluid, either as rheology rows (Cp, Np, Kvp, Time) or as friction rows (a
 * diameter and up to three rate and pressure-loss points). The FluidDescriptions passed to the
 * constructor fixes the mode for the dialog's lifetime. The constructor loads unit lists through a
 * database-backed UnitConverter and builds two log-log charts, and ShowWindow then opens the
 * dialog modally. Window_Loaded makes fluidTemp, a deep copy converted from calculation units into
 * the units in settings.units, binds it to a grid and fills the unit combos. Unit combos convert
 * fluidTemp in place and record the new unit in settings, and edits redraw the chart; on OK,
 * CheckData validates and a copy converted back to calculation units replaces fluid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using dmslib;
using dct;
using static dmslib.FluidTableType;

namespace WellboreView3D
{
    public partial class AddOrEditFluid : Window
    {
        /// <summary>
        /// Supplies the database connection and name for the unit converter, and the renderer
        /// option read in CreateChart.
        /// </summary>
        MainData mainData = null;
        /// <summary>
        /// Translates the window title, the error messages, the chart titles and the unit labels
        /// shown in the combos.
        /// </summary>
        LngDictionary dictionary = null;

        //global variables
        UnitConverter unitConverter = null;
        /// <summary>
        /// In each unit list, element 0 is the unit name used for conversion and for
        /// settings.units, and element 1 is passed with it to ExcludeTranslation to build the combo
        /// label. Combos are filled in list order, so a combo's SelectedIndex indexes straight into
        /// its list.
        /// </summary>
        List<string[]> diameterUnits = null;
        List<string[]> rateUnits = null;
        List<string[]> pressureLossUnits = null;
        /// <summary>
        /// These two lists are loaded only in rheology mode and stay null in friction mode. Polymer
        /// concentration units are taken from the "density" category.
        /// </summary>
        List<string[]> polConcUnits = null;
        List<string[]> viscConsIndUnits = null;
        List<string[]> densityUnits = null;
        /// <summary>
        /// Becomes true only in btnOK_Click after CheckData passes, and ShowWindow returns it.
        /// </summary>
        bool done = false;
        /// <summary>
        /// Holds the caller's object in calculation units until OK, when it is replaced by a newly
        /// built FluidType.
        /// </summary>
        FluidType fluid;
        /// <summary>
        /// The working copy that the grid is bound to, held in display units. It stays null until
        /// Window_Loaded, and RefreshList depends on that.
        /// </summary>
        FluidType fluidTemp;
        /// <summary>
        /// Chooses between the rheology and friction paths in nearly every method, and it never
        /// changes after construction.
        /// </summary>
        FluidDescriptions fluidDescription;
        /// <summary>
        /// settings.units holds the display unit of each quantity. The combo handlers treat it as
        /// the unit fluidTemp is currently in, and they overwrite it after each conversion.
        /// </summary>
        dmslib.BottomHoleSettings settings;
        /// <summary>
        /// lcuFrictionCurves0 plots pressure-loss curves computed from rheology rows, and
        /// lcuFrictionCurves plots the friction rows' own points.
        /// </summary>
        LightningChartLib.WPF.Charting.LightningChart lcuFrictionCurves0;
        LightningChartLib.WPF.Charting.LightningChart lcuFrictionCurves;

        /// <summary>
        /// Series colours are picked by series count modulo 10, so the eleventh series starts over
        /// at the first colour.
        /// </summary>
        public static Color[] defaultLineColors = new Color[]
        {
            Colors.Red,
            Colors.Green,
            Colors.Blue,
            Colors.Violet,
            Colors.Orange,
            Colors.Brown,
            Colors.Black,
            Colors.DeepPink,
            Colors.Coral,
            Colors.LightGreen,
        };

        /// <summary>
        /// Must run before ShowWindow. The unit converter is ready before InitializeComponent, and
        /// each combo list is loaded here, but the combos themselves are filled later in
        /// Window_Loaded.
        /// </summary>
        public AddOrEditFluid(FluidType fluid, FluidDescriptions fluidDescription, MainData mainData, LngDictionary dictionary, dmslib.BottomHoleSettings settings)
        {
            this.fluid = fluid;
            this.fluidDescription = fluidDescription;
            this.mainData = mainData;
            this.dictionary = dictionary;
            this.settings = settings;

            // Default units are read and applied to mainData before any GetUnitNames call below.
            string connectionString = DB.GetConnectionString(mainData);
            unitConverter = new UnitConverter(connectionString, mainData.SQLDatabaseName, "UnitConverter");
            unitConverter.ReadDefaultUnitsAndUpdate(this.mainData);

            // Named controls such as tcMain, bdChart0 and bdChart1 exist only after this call, so
            // every later line in the constructor depends on it.
            InitializeComponent();

            // Tab 0 holds the rheology editor and tab 1 the friction editor. Only the matching tab
            // is selected, and the other is collapsed so the user cannot switch modes.
            if (fluidDescription == FluidDescriptions.RHEOLOGY_DATA)
            {
                // A null list is taken as a new fluid. An empty list is created and the name is
                // cleared, so the name box starts blank and CheckData will ask for a name.
                if(fluid.RheologyData==null)
                {
                    fluid.RheologyData = new List<RheologyDataType>();
                    fluid.Name = "";
                }
                

                // Concentration is offered in density units, and the consistency index has its own
                // unit category.
                polConcUnits = unitConverter.GetUnitNames("density");
                viscConsIndUnits = unitConverter.GetUnitNames("viscometer consistency index");
                Width = 920; MinWidth = 920;
                Height = 750; MinHeight = 700;
                Title = dictionary.Translate("RheologyData");
                tcMain.SelectedIndex = 0;
                ((TabItem)tcMain.Items[1]).Visibility = Visibility.Collapsed;
            }
            else
            {
                // Same handling as the rheology branch: a null friction list means a new fluid, so
                // the list is created and the name is cleared.
                if (fluid.FrictionData == null)
                {
                    fluid.FrictionData = new List<FrictionDataType>();
                    fluid.Name = "";
                }

                Title = dictionary.Translate("FrictionData");
                tcMain.SelectedIndex = 1;
                ((TabItem)tcMain.Items[0]).Visibility = Visibility.Collapsed;

                Width = 920; MinWidth = 920;
                Height = 750; MinHeight = 700;
            }

            // These four lists are loaded in both modes. In rheology mode the diameter, rate and
            // pressure-loss lists only steer how the chart is drawn.
            diameterUnits = unitConverter.GetUnitNames("length");
            rateUnits = unitConverter.GetUnitNames("volume flow rate");
            pressureLossUnits = unitConverter.GetUnitNames("pressure loss");
            densityUnits = unitConverter.GetUnitNames("density");

            // Both charts are created even though only one tab can be seen. A double click on a
            // chart redraws it from fluidTemp, which also brings back the computed axis range
            // after zooming or panning.
            lcuFrictionCurves0 = CreateChart();
            lcuFrictionCurves0.MouseDoubleClick += new MouseButtonEventHandler(lcuFrictionCurves0_MouseDoubleClick);
            bdChart0.Child = lcuFrictionCurves0;

            lcuFrictionCurves = CreateChart();
            lcuFrictionCurves.MouseDoubleClick += new MouseButtonEventHandler(lcuFrictionCurves_MouseDoubleClick);
            bdChart1.Child = lcuFrictionCurves;

            // These titles last only until the first redraw. The Display methods replace the chart
            // title with the fluid name and the axis titles with the selected unit labels.
            lcuFrictionCurves0.Title.Text = dictionary.Translate("PressureLoss");
            lcuFrictionCurves0.ViewXY.YAxes[0].Title.Text = dictionary.Translate("PressureLoss");
            lcuFrictionCurves0.ViewXY.XAxes[0].Title.Text = dictionary.Translate("FlowRate");

            lcuFrictionCurves.Title.Text = dictionary.Translate("PressureLoss");
            lcuFrictionCurves.ViewXY.YAxes[0].Title.Text = dictionary.Translate("PressureLoss");
            lcuFrictionCurves.ViewXY.XAxes[0].Title.Text = dictionary.Translate("FlowRate");
        }

        /// <summary>
        /// Returns true only when OK passed validation. fluid is then a new object in calculation
        /// units; otherwise it is the object passed in.
        /// </summary>
        public bool ShowWindow(out FluidType fluid)
        {
            // ShowDialog blocks until the window closes. Window_Loaded, every handler and the OK
            // button all run inside this call, so fluid and done are read only after it returns.
            this.ShowDialog();
            // Without OK this is the constructor's argument. For a new fluid, the constructor has
            // already given it an empty list and an empty name.
            fluid = this.fluid;
            return done;
        }

        /// <summary>
        /// Builds the working copy, binds the grid and fills the combos with the current units
        /// selected. It then calls RefreshList, which draws the first chart and sets the remove
        /// button's state.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The name comes from the original fluid, and it is copied back onto fluidTemp only
            // when OK is pressed.
            tbFluidName.Text = fluid.Name;

            if (fluidDescription == FluidDescriptions.RHEOLOGY_DATA)
            {
                // fluidTemp is a working copy converted from calculation units to the user's
                // units. The grid edits it, and fluid is replaced only on OK, so Close leaves the
                // caller's object unchanged.
                fluidTemp = CopyFluidRh(fluid, BottomHoleSettings.Units.CALC_POLYMER_CONCENTRATION_UNIT, settings.units.PolymerConcentrationUnit, BottomHoleSettings.Units.CALC_VISCOSITY_CONS_INDEX_UNIT, settings.units.ViscosityConsistencyIndexUnit, BottomHoleSettings.Units.CALC_DENSITY_UNIT, settings.units.DensityUnit);

                tbFluidDensity2.Text = ConvertDouble.ToString(fluidTemp.FluidDensity, 3);
                // The density on the copy is still in calculation units, because
                // RecalculateFluidDataRh does not convert density. It is converted here through
                // the text box instead.
                ConvertFluidDensity(tbFluidDensity2, BottomHoleSettings.Units.CALC_DENSITY_UNIT, settings.units.DensityUnit);

                // The grid always starts with at least one row. Row 0 is the base row: its Time
                // cannot be edited and the row cannot be removed.
                if (fluidTemp.RheologyData.Count == 0) fluidTemp.RheologyData.Add(new RheologyDataType());

                // The grid is bound to the list object itself, so cell edits change fluidTemp's
                // rows directly. When code adds or removes rows, the grid needs Items.Refresh.
                dgRheologyData.ItemsSource = fluidTemp.RheologyData;
                lcuFrictionCurves0.ViewXY.LegendBoxes[0].Offset.X = 30;
                lcuFrictionCurves0.ViewXY.LegendBoxes[0].Offset.Y = 25;
                lcuFrictionCurves0.ViewXY.LegendBoxes[0].Shadow.Visible = false;
                lcuFrictionCurves0.Title.Shadow.Style = LightningChartLib.WPF.Charting.TextShadowStyle.Off;
                lcuFrictionCurves0.ViewXY.XAxes[0].Title.Shadow.Style = LightningChartLib.WPF.Charting.TextShadowStyle.Off;
                lcuFrictionCurves0.ViewXY.YAxes[0].Title.Shadow.Style = LightningChartLib.WPF.Charting.TextShadowStyle.Off;

                // FindIndex returns -1 when the unit stored in settings is not in the list, and
                // the combo is then left with no selection.
                foreach (string[] unit in polConcUnits)
                {
                    cbPolymerConcentrationUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbPolymerConcentrationUnit.SelectedIndex = polConcUnits.FindIndex(x => x[0] == settings.units.PolymerConcentrationUnit);

                foreach (string[] unit in viscConsIndUnits)
                {
                    cbViscoIndexUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbViscoIndexUnit.SelectedIndex = viscConsIndUnits.FindIndex(x => x[0] == settings.units.ViscosityConsistencyIndexUnit);

                foreach (string[] unit in densityUnits)
                {
                    cbFluidDensityUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbFluidDensityUnit.SelectedIndex = densityUnits.FindIndex(x => x[0] == settings.units.DensityUnit);

                // In rheology mode the diameter and rate combos start from settings, but changing
                // them only redraws the chart and never converts grid data.
                foreach (string[] unit in diameterUnits)
                {
                    cbDiameterUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbDiameterUnit.SelectedIndex = diameterUnits.FindIndex(x => x[0] == settings.units.InnerDiameterUnit);

                foreach (string[] unit in rateUnits)
                {
                    cbRateUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbRateUnit.SelectedIndex = rateUnits.FindIndex(x => x[0] == settings.units.VolumeFlowRateUnit);

                foreach (string[] item in pressureLossUnits)
                {
                    cbPressureLossUnit.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                }
                var defPressUnit = unitConverter.GetDefaultUnit("pressure loss");
                // The pressure-loss unit starts from the converter's default, not from settings,
                // and changing it is never saved to settings.
                cbPressureLossUnit.SelectedIndex = pressureLossUnits.FindIndex(x => x[0] == unitConverter.GetDefaultUnit("pressure loss"));
            }
            else
            {
                // Only diameter, flow rate and pressure loss are converted on the copy. Density is
                // handled through tbFluidDensity3 on the next lines.
                fluidTemp = CopyFluidFr(fluid, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, settings.units.InnerDiameterUnit, BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, settings.units.VolumeFlowRateUnit, BottomHoleSettings.Units.CALC_PRESSURE_LOSS_UNIT, settings.units.PressureLossUnit);

                tbFluidDensity3.Text = ConvertDouble.ToString(fluidTemp.FluidDensity, 3);
                ConvertFluidDensity(tbFluidDensity3, BottomHoleSettings.Units.CALC_DENSITY_UNIT, settings.units.DensityUnit);
                // The friction grid also starts with one empty row. Unlike row 0 in rheology mode,
                // this row is not protected: it can be removed, and its fields can be edited.
                if (fluidTemp.FrictionData.Count == 0) fluidTemp.FrictionData.Add(new FrictionDataType());

                dgFrictionData.ItemsSource = fluidTemp.FrictionData;
                lcuFrictionCurves.ViewXY.LegendBoxes[0].Offset.X = 30;
                lcuFrictionCurves.ViewXY.LegendBoxes[0].Offset.Y = 25;
                lcuFrictionCurves.ViewXY.LegendBoxes[0].Shadow.Visible = false;
                lcuFrictionCurves.Title.Shadow.Style = LightningChartLib.WPF.Charting.TextShadowStyle.Off;
                lcuFrictionCurves.ViewXY.XAxes[0].Title.Shadow.Style = LightningChartLib.WPF.Charting.TextShadowStyle.Off;
                lcuFrictionCurves.ViewXY.YAxes[0].Title.Shadow.Style = LightningChartLib.WPF.Charting.TextShadowStyle.Off;

                // cbDiameter is the unit of the Diameter column, and its handler converts every
                // row's diameter.
                foreach (string[] unit in diameterUnits)
                {
                    cbDiameter.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbDiameter.SelectedIndex = diameterUnits.FindIndex(x => x[0] == settings.units.InnerDiameterUnit);

                foreach (string[] item in rateUnits)
                {
                    cbP1X.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                    cbP2X.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                    cbP3X.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                }
                // The three rate combos share one unit, and so do the three pressure-loss combos.
                // cbP1X and cbP1Y are read as the unit for all three points.
                var index = rateUnits.FindIndex(x => x[0] == settings.units.VolumeFlowRateUnit);
                cbP1X.SelectedIndex = index;
                cbP2X.SelectedIndex = index;
                cbP3X.SelectedIndex = index;

                foreach (string[] item in pressureLossUnits)
                {
                    cbP1Y.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                    cbP2Y.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                    cbP3Y.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                }
                // Unlike the rheology tab, the friction pressure-loss combos start from
                // settings.units.PressureLossUnit, which is the unit CopyFluidFr converted the
                // rows into.
                index = -1;
                index = pressureLossUnits.FindIndex(x => x[0] == settings.units.PressureLossUnit);
                cbP1Y.SelectedIndex = index;
                cbP2Y.SelectedIndex = index;
                cbP3Y.SelectedIndex = index;

                // The friction tab has its own density box and density combo, but both density
                // combos write the same settings.units.DensityUnit.
                foreach (string[] unit in densityUnits)
                {
                    cbFluidDensityUnit2.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbFluidDensityUnit2.SelectedIndex = densityUnits.FindIndex(x => x[0] == settings.units.DensityUnit);
            }

            // fluidTemp is set by now, so this call refreshes the grid, draws the chart and sets
            // the remove button's state.
            RefreshList();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Sends the call to the rheology or friction copy based on the fluid's own Description.
        /// The meaning of the three unit pairs depends on which one is chosen.
        /// </summary>
        FluidType CopyFluid(FluidType fluid, string unitFrom1, string unitTo1, string unitFrom2, string unitTo2, string unitFrom3, string unitTo3)
        {
            if (fluid.Description == FluidDescriptions.RHEOLOGY_DATA)
                return CopyFluidRh(fluid, unitFrom1, unitTo1, unitFrom2, unitTo2, unitFrom3, unitTo3);
            else
                return CopyFluidFr(fluid, unitFrom1, unitTo1, unitFrom2, unitTo2, unitFrom3, unitTo3);

        }

        /// <summary>
        /// Deep-copies the rows so that unit conversion never touches the source fluid. The density
        /// pair is accepted but not applied here, because density is converted separately.
        /// </summary>
        FluidType CopyFluidRh(FluidType fluid, string unitFrom_massConc, string unitTo_massConc, string unitFrom_viscConsIndex, string unitTo_viscConsIndex, string unitFrom_density, string unitTo_density)
        {
            // New rows are built from Cp, Np, Kvp and Time, so the unit conversion below changes
            // only the copies.
            List<RheologyDataType> rhdata = new List<RheologyDataType>();
            foreach (RheologyDataType rh in fluid.RheologyData)
            {
                RheologyDataType rhTemp = new RheologyDataType(rh.Cp, rh.Np, rh.Kvp, rh.Time);
                rhdata.Add(rhTemp);
            }

            // The friction list is left null, and Description is forced to RHEOLOGY_DATA so that
            // RecalculateFluidData takes the rheology branch. Name, DefaultFactorXA,
            // DefaultFactorXB and FluidDensity are carried over unchanged.
            FluidType fluidTemp = new FluidType(fluid.Name, FluidDescriptions.RHEOLOGY_DATA, rhdata, null, fluid.DefaultFactorXA, fluid.DefaultFactorXB, fluid.FluidDensity);
            // This ends in RefreshList, which redraws from the field fluidTemp, not from this new
            // copy. During Window_Loaded that field is still null, so nothing is drawn.
            RecalculateFluidData(fluidTemp, unitFrom_massConc, unitTo_massConc, unitFrom_viscConsIndex, unitTo_viscConsIndex, unitFrom_density, unitTo_density);

            return fluidTemp;
        }
        /// <summary>
        /// Deep-copies the friction rows, then converts diameter, flow rate and pressure loss.
        /// Density is carried over without conversion.
        /// </summary>
        FluidType CopyFluidFr(FluidType fluid, string unitFrom_id, string unitTo_id, string unitFrom_flowRate, string unitTo_flowRate, string unitFrom_pressureLoss, string unitTo_pressureLoss)
        {
            // Each row is rebuilt from Diameter and the six point values, so the source rows keep
            // their units.
            List<FrictionDataType> fr = new List<FrictionDataType>();
            foreach (FrictionDataType dp in fluid.FrictionData)
            {
                FrictionDataType frTemp = new FrictionDataType(dp.Diameter, dp.P1X, dp.P1Y, dp.P2X, dp.P2Y, dp.P3X, dp.P3Y);
                fr.Add(frTemp);
            }

            // The rheology list is left null, and Description is forced to FRICTION_DATA so that
            // the friction conversion runs.
            FluidType fluidTemp = new FluidType(fluid.Name, FluidDescriptions.FRICTION_DATA, null, fr, fluid.DefaultFactorXA, fluid.DefaultFactorXB, fluid.FluidDensity);
            RecalculateFluidData(fluidTemp, unitFrom_id, unitTo_id, unitFrom_flowRate, unitTo_flowRate, unitFrom_pressureLoss, unitTo_pressureLoss);

            return fluidTemp;
        }

        /// <summary>
        /// Routes on the Description of the fluid passed in. The rheology branch uses only the
        /// first two unit pairs, so a third pair passed for density is ignored.
        /// </summary>
        private void RecalculateFluidData(FluidType fluid, string unitFrom1, string unitTo1, string unitFrom2, string unitTo2, string unitFrom3, string unitTo3)
        {
            if (fluid.Description == FluidDescriptions.RHEOLOGY_DATA)
                RecalculateFluidDataRh(fluid, unitFrom1, unitTo1, unitFrom2, unitTo2);
            else
                RecalculateFluidDataFr(fluid, unitFrom1, unitTo1, unitFrom2, unitTo2, unitFrom3, unitTo3);
        }
        /// <summary>
        /// Converts Cp and Kvp in place from one unit to another. If either unit name cannot be
        /// resolved, that column is left unchanged without any error.
        /// </summary>
        private void RecalculateFluidDataRh(FluidType fluid, string unitFrom_massConc, string unitTo_massConc, string unitFrom_viscConsIndex, string unitTo_viscConsIndex)
        {
            // Each unitType carries a factor and an offset. CalculateValue takes the value with
            // the source pair and returns it expressed in the target pair.
            UnitConverter.unitType ut1, ut2;
            // Because of &&, the target unit is looked up only when the source unit resolves. Both
            // lookups must succeed before any row is touched.
            if (unitConverter.TryGetUnitParameters(unitFrom_massConc, out ut1) && unitConverter.TryGetUnitParameters(unitTo_massConc, out ut2))
            {
                for (int i = 0; i < fluid.RheologyData.Count; i++)
                {
                    fluid.RheologyData[i].Cp = UnitConverter.CalculateValue(fluid.RheologyData[i].Cp, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                }
            }
            // The Kvp column is checked separately from Cp, so one column can be converted while
            // the other is left as it was.
            if (unitConverter.TryGetUnitParameters(unitFrom_viscConsIndex, out ut1) && unitConverter.TryGetUnitParameters(unitTo_viscConsIndex, out ut2))
            {
                for (int i = 0; i < fluid.RheologyData.Count; i++)
                {
                    fluid.RheologyData[i].Kvp = UnitConverter.CalculateValue(fluid.RheologyData[i].Kvp, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                }
            }
            // Redraws the grid and the chart from fluidTemp, even when the fluid just converted is
            // a different copy.
            RefreshList();
        }

        private void RecalculateFluidDataFr(FluidType fluid, string unitFrom_id, string unitTo_id, string unitFrom_flowRate, string unitTo_flowRate, string unitFrom_pressureLoss, string unitTo_pressureLoss)
        {
            UnitConverter.unitType ut1, ut2;
            // Each of the three quantities is resolved on its own, so an unknown diameter unit
            // still lets the rate and pressure-loss columns convert.
            if (unitConverter.TryGetUnitParameters(unitFrom_id, out ut1) && unitConverter.TryGetUnitParameters(unitTo_id, out ut2))
            {
                for (int i = 0; i < fluid.FrictionData.Count; i++)
                {
                    // Diameter is rounded to 3 decimals after each conversion, so switching units
                    // back and forth can drift slightly. The flow and pressure values are not
                    // rounded.
                    fluid.FrictionData[i].Diameter = ConvertDouble.ToDouble(UnitConverter.CalculateValue(fluid.FrictionData[i].Diameter, ut1.factor, ut1.offset, ut2.factor, ut2.offset), 3);
                }
            }
            // All three rate values of each row are converted, including a P1X of zero that marks
            // P1 as absent.
            if (unitConverter.TryGetUnitParameters(unitFrom_flowRate, out ut1) && unitConverter.TryGetUnitParameters(unitTo_flowRate, out ut2))
            {
                for (int i = 0; i < fluid.FrictionData.Count; i++)
                {
                    fluid.FrictionData[i].P1X = UnitConverter.CalculateValue(fluid.FrictionData[i].P1X, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    fluid.FrictionData[i].P2X = UnitConverter.CalculateValue(fluid.FrictionData[i].P2X, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    fluid.FrictionData[i].P3X = UnitConverter.CalculateValue(fluid.FrictionData[i].P3X, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                }
            }
            // The pressure-loss values are converted the same way as the rates, without rounding.
            if (unitConverter.TryGetUnitParameters(unitFrom_pressureLoss, out ut1) && unitConverter.TryGetUnitParameters(unitTo_pressureLoss, out ut2))
            {
                for (int i = 0; i < fluid.FrictionData.Count; i++)
                {
                    fluid.FrictionData[i].P1Y = UnitConverter.CalculateValue(fluid.FrictionData[i].P1Y, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    fluid.FrictionData[i].P2Y = UnitConverter.CalculateValue(fluid.FrictionData[i].P2Y, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    fluid.FrictionData[i].P3Y = UnitConverter.CalculateValue(fluid.FrictionData[i].P3Y, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                }
            }
            RefreshList();
        }

        /// <summary>
        /// Redraws only the grid and chart of the active mode, chosen here by
        /// fluidTemp.Description.
        /// </summary>
        private void RefreshList()
        {
            // During construction RecalculateFluidData is not yet reached, and fluidTemp is null
            // until Window_Loaded runs.
            if (fluidTemp == null) return;

            if (fluidTemp.Description == FluidDescriptions.RHEOLOGY_DATA)
            {
                dgRheologyData.Items.Refresh();
                DisplayRheologyParametersOnChart();
            }
            else
            {
                dgFrictionData.Items.Refresh();
                DisplayFrictionParametersOnChart();
            }

            EnableDisableButtons();
        }

        private void EnableDisableButtons()
        {
            if (fluidDescription == FluidDescriptions.RHEOLOGY_DATA)
            {
                // Removing is allowed only with a selection and more than one row, so the base row
                // always remains.
                if (dgRheologyData.SelectedIndex != -1 && dgRheologyData.Items.Count > 1)
                    btnRemoveFluidParameters_Rheology.IsEnabled = true;
                else
                    btnRemoveFluidParameters_Rheology.IsEnabled = false;
            }
            else
            {
                // In friction mode any selected row may be removed, even the last one, which
                // leaves an empty grid.
                if (dgFrictionData.SelectedIndex != -1) btnRemoveFluidParameters_Friction.IsEnabled = true; else btnRemoveFluidParameters_Friction.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure. Before returning false it
        /// selects the offending row, so btnOK_Click only has to show the message. errorMessage is
        /// empty when it returns true.
        /// </summary>
        private bool CheckData(out string errorMessage)
        {
            errorMessage = "";
            // A name made only of whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(tbFluidName.Text))
            {
                errorMessage = "'" + dictionary.Translate("FluidName") + "' " + dictionary.Translate("cannotBeEmpty");
                return false;
            }

            if (fluidDescription == FluidDescriptions.RHEOLOGY_DATA)
            {
                double result;
                // The density text is only checked for parsing, so zero or a negative value
                // passes.
                if (!ConvertDouble.TryConvertToDouble(tbFluidDensity2.Text, out result))
                {
                    errorMessage = dictionary.Translate("InvalidData") + ": " + dictionary.Translate("FluidDensity");
                    return false;
                }
                // prev holds the row before the current one, so Time can be compared across
                // neighbours. It is null only for the first row.
                RheologyDataType prev = null;
                foreach (RheologyDataType rd in fluidTemp.RheologyData)
                {
                    string errorMsg = "";
                    // Np and Kvp are checked before Time, so a row with both faults reports the
                    // parameter error.
                    if (!CheckParameters(rd, out errorMsg))
                    {
                        dgRheologyData.SelectedItem = rd;
                        errorMessage = dictionary.Translate("WrongParameters!") + " " + errorMsg;
                        return false;
                    }

                    if (prev == null)
                    {
                        // The first row must have Time exactly 0. Later rows must have Time above
                        // 0 and strictly increasing, for example 0, 5, 10. A repeated 5 fails.
                        if (rd.Time != 0)
                        {
                            dgRheologyData.SelectedItem = rd;
                            errorMessage = dictionary.Translate("Time") + " < 0!";
                            return false;
                        }
                    }
                    else
                    {
                        // Example: Times 0, 5, 3 pass the first two rows, and the third fails on
                        // the ordering check because 3 <= 5.
                        if (rd.Time <= 0)
                        {
                            dgRheologyData.SelectedItem = rd;
                            errorMessage = dictionary.Translate("Time") + " <= 0!";
                            return false;
                        }
                        if (rd.Time <= prev.Time)
                        {
                            dgRheologyData.SelectedItem = rd;
                            errorMessage = dictionary.Translate("WrongParameters!") + " " + dictionary.Translate("Time");
                            return false;
                        }
                    }
                    prev = rd;
                }
            }
            else
            {
                double result;
                if (!ConvertDouble.TryConvertToDouble(tbFluidDensity3.Text, out result))
                {
                    errorMessage = dictionary.Translate("InvalidData") + ": " + dictionary.Translate("FluidDensity");
                    return false;
                }
                // Friction rows are checked only one by one. No order between rows or between
                // diameters is required.
                foreach (FrictionDataType fr in fluidTemp.FrictionData)
                {
                    string errorMsg = "";
                    if (!CheckParameters(fr, out errorMsg))
                    {
                        dgFrictionData.SelectedItem = fr;
                        errorMessage = dictionary.Translate("WrongParameters!") + " " + errorMsg;
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Closing without OK leaves done false, so ShowWindow returns the original object and the
        /// edits to fluidTemp are dropped. Unit changes already written to settings.units stay in
        /// place.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only a fluid that passes validation is converted back and stored. On failure the working
        /// copy and the dialog stay as they are.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string message = "";
            if (CheckData(out message))
            {
                // The name stored is the box text, which the TextChanged handler limits to 30
                // characters.
                fluidTemp.Name = tbFluidName.Text;
                if (fluidDescription == FluidDescriptions.RHEOLOGY_DATA)
                {
                    // The density text is converted back to calculation units before it is stored
                    // on fluidTemp, and the copy below then converts the grid columns back as
                    // well.
                    ConvertFluidDensity(tbFluidDensity2, settings.units.DensityUnit, BottomHoleSettings.Units.CALC_DENSITY_UNIT);
                    double conc = 1.0;
                    // CheckData already parsed this box, but the text has since been rewritten in
                    // calculation units by ConvertFluidDensity, so it is parsed again here.
                    ConvertDouble.TryConvertToDouble(tbFluidDensity2.Text, out conc);
                    fluidTemp.FluidDensity = conc;
                    // The copy is made from fluidTemp, so the saved fluid holds new row objects
                    // and the grid's rows are never handed out.
                    fluid = CopyFluidRh(fluidTemp, settings.units.PolymerConcentrationUnit, BottomHoleSettings.Units.CALC_POLYMER_CONCENTRATION_UNIT, settings.units.ViscosityConsistencyIndexUnit, BottomHoleSettings.Units.CALC_VISCOSITY_CONS_INDEX_UNIT, settings.units.DensityUnit, BottomHoleSettings.Units.CALC_DENSITY_UNIT);
                }
                else
                {
                    // Same return path as the rheology branch: density goes back through the text
                    // box, and the rows go back through CopyFluidFr.
                    ConvertFluidDensity(tbFluidDensity3, settings.units.DensityUnit, BottomHoleSettings.Units.CALC_DENSITY_UNIT);
                    double conc = 1.0;
                    ConvertDouble.TryConvertToDouble(tbFluidDensity3.Text, out conc);
                    fluidTemp.FluidDensity = conc;
                    fluid = CopyFluidFr(fluidTemp, settings.units.InnerDiameterUnit, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, settings.units.VolumeFlowRateUnit, BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, settings.units.PressureLossUnit, BottomHoleSettings.Units.CALC_PRESSURE_LOSS_UNIT);

                }

                // done is set only after fluid has been replaced, and Close then ends the
                // ShowDialog call inside ShowWindow.
                done = true;
                this.Close();
            }
            else
            {
                // The dialog stays open with the offending row selected by CheckData.
                MessageBox.Show(message, dictionary.Translate("Error"));
            }
        }
        /// <summary>
        /// Assigning Text inside the handler raises it again, but the text is then exactly 30
        /// characters long, so the second pass changes nothing.
        /// </summary>
        private void tbFluidName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fluid names are cut to 30 characters as the user types, and the caret is moved to
            // the end.
            if (tbFluidName.Text.Length > 30)
            {
                tbFluidName.Text = tbFluidName.Text.Remove(30);
                tbFluidName.CaretIndex = tbFluidName.Text.Length;
            }

        }

        private void cbPolymerConcentrationUnit_DropDownClosed(object sender, EventArgs e)
        {
            // Both columns are converted from the units stored in settings to the current combo
            // selections. Settings is updated afterwards so that the old unit is still known
            // during the conversion. The column whose combo did not change converts onto its own
            // unit and is left as it was.
            RecalculateFluidDataRh(fluidTemp, settings.units.PolymerConcentrationUnit, polConcUnits[cbPolymerConcentrationUnit.SelectedIndex][0], settings.units.ViscosityConsistencyIndexUnit, viscConsIndUnits[cbViscoIndexUnit.SelectedIndex][0]);
            settings.units.PolymerConcentrationUnit = polConcUnits[cbPolymerConcentrationUnit.SelectedIndex][0];
        }

        /// <summary>
        /// Makes the same conversion call as the polymer handler, with both columns taken from
        /// settings to the current combos. Only the consistency index unit is then stored.
        /// </summary>
        private void cbViscoIndexUnit_DropDownClosed(object sender, EventArgs e)
        {
            RecalculateFluidDataRh(fluidTemp, settings.units.PolymerConcentrationUnit, polConcUnits[cbPolymerConcentrationUnit.SelectedIndex][0], settings.units.ViscosityConsistencyIndexUnit, viscConsIndUnits[cbViscoIndexUnit.SelectedIndex][0]);
            settings.units.ViscosityConsistencyIndexUnit = viscConsIndUnits[cbViscoIndexUnit.SelectedIndex][0];
        }

        private void cbFluidDensityUnit_DropDownClosed(object sender, EventArgs e)
        {
            // Settings must hold the previous unit at this point. Assigning it first would turn
            // this into a no-op conversion.
            ConvertFluidDensity(tbFluidDensity2, settings.units.DensityUnit, densityUnits[cbFluidDensityUnit.SelectedIndex][0]);
            settings.units.DensityUnit = densityUnits[cbFluidDensityUnit.SelectedIndex][0];
        }

        /// <summary>
        /// The density lives only in the text box, so each conversion starts from the rounded text
        /// of the previous one. Switching units back and forth can drift in the last decimal.
        /// </summary>
        void ConvertFluidDensity(TextBox tb, string unitFrom, string unitTo)
        {
            // Text that does not parse is left as it is. Only parsable text is rewritten, with 3
            // decimals.
            double conc = 1.0;
            if (ConvertDouble.TryConvertToDouble(tb.Text, out conc))
            {
                UnitConverter.unitType ut1, ut2;
                // If either unit name does not resolve, the text stays as it is and no error is
                // reported.
                if (unitConverter.TryGetUnitParameters(unitFrom, out ut1) && unitConverter.TryGetUnitParameters(unitTo, out ut2))
                {
                    tb.Text = ConvertDouble.ToString(UnitConverter.CalculateValue(conc, ut1.factor, ut1.offset, ut2.factor, ut2.offset), 3);
                }
            }
        }

        /// <summary>
        /// Stops edits of Time on the base row. The column is recognised only when its Header text
        /// is exactly "hdrTime", so renaming that header would turn this protection off.
        /// </summary>
        private void dgRheologyData_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // This guard runs only when at least one cell is selected. Otherwise the edit goes
            // ahead unchecked.
            if (dgRheologyData.SelectedCells.Count > 0)
            {
                if (e.Column.Header != null)
                {
                    if (e.Column.Header.ToString() == "hdrTime")
                    {
                        RheologyDataType rh = e.Row.Item as RheologyDataType;

                        if (rh != null)
                        {
                            // The base row's Time is fixed at the 0 that CheckData requires.
                            if (rh == fluidTemp.RheologyData[0])
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Selection changes re-evaluate whether Remove is allowed.
        /// </summary>
        private void dgRheologyData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableButtons();
        }

        /// <summary>
        /// A new row takes Cp from the base row, with Np, Kvp and Time set to 0. It fails CheckData
        /// until the user enters a positive n', a positive K' and a Time greater than the previous
        /// row's.
        /// </summary>
        private void btnAddFluidParameters_Rheology_Click(object sender, RoutedEventArgs e)
        {
            if (fluidTemp.RheologyData.Count == 0)
                fluidTemp.RheologyData.Add(new RheologyDataType());
            else
                fluidTemp.RheologyData.Add(new RheologyDataType(fluidTemp.RheologyData[0].Cp, 0.0, 0.0, 0.0));

            // The chart is not redrawn here. A new row with zero K' would be skipped by the chart
            // anyway.
            dgRheologyData.Items.Refresh();
            EnableDisableButtons();
        }
        private void btnRemoveFluidParameters_Rheology_Click(object sender, RoutedEventArgs e)
        {
            // Remove acts on the single SelectedItem, so only one row is removed per click.
            if (dgRheologyData.SelectedItem != null)
            {
                RheologyDataType rh = dgRheologyData.SelectedItem as RheologyDataType;
                // The base row is never removed, even if it is selected.
                if (rh != fluidTemp.RheologyData[0])
                {
                    fluidTemp.RheologyData.Remove(rh);
                    dgRheologyData.Items.Refresh();
                    DisplayRheologyParametersOnChart();
                }
            }
            EnableDisableButtons();

        }

        private void dgRheologyData_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
                DisplayRheologyParametersOnChart();
        }

        /// <summary>
        /// Any mouse release over the grid redraws the chart, so values just typed into cells show
        /// up without pressing Return.
        /// </summary>
        private void dgRheologyData_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DisplayRheologyParametersOnChart();
        }
        /// <summary>
        /// The diameter box is read only when the chart is drawn, and Return triggers that redraw.
        /// </summary>
        private void tbDiameter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                DisplayRheologyParametersOnChart();
        }

        /// <summary>
        /// The rheology tab's diameter, rate and pressure-loss combos change only how the chart is
        /// drawn. Grid values are not converted.
        /// </summary>
        private void cbDiameterUnit_DropDownClosed(object sender, EventArgs e)
        {
            DisplayRheologyParametersOnChart();
        }

        private void cbFrictionUnit_DropDownClosed(object sender, EventArgs e)
        {
            DisplayRheologyParametersOnChart();
        }

        private void cbRateUnit_DropDownClosed(object sender, EventArgs e)
        {
            DisplayRheologyParametersOnChart();
        }
        /// <summary>
        /// A double click redraws the chart, which also resets the axis range after zooming or
        /// panning.
        /// </summary>
        private void lcuFrictionCurves0_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DisplayRheologyParametersOnChart();
        }

        /// <summary>
        /// Only Np and Kvp must be strictly positive. Cp and Time are not checked here, and Time is
        /// handled in CheckData.
        /// </summary>
        private bool CheckParameters(RheologyDataType rd, out string errorMsg)
        {
            errorMsg = "";
            if (rd.Np <= 0)
            {
                errorMsg = "n' <= 0!";
                return false;
            }
            if (rd.Kvp <= 0)
            {
                errorMsg = "K' <= 0!";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Plots a pressure-loss curve for each valid rheology row, at one pipe diameter taken from
        /// tbDiameter. The rates, diameter, density and row values are all converted into
        /// calculation units first, and only the plotted X and Y values go back into the units
        /// selected in the combos.
        /// </summary>
        private void DisplayRheologyParametersOnChart()
        {
            // Series are cleared first, so every early return below leaves an empty chart with
            // updated titles.
            lcuFrictionCurves0.ViewXY.PointLineSeries.Clear();
            lcuFrictionCurves0.Title.Text = tbFluidName.Text;
            // The axis titles are the selected combo labels. With no selection, as string yields
            // null.
            lcuFrictionCurves0.ViewXY.XAxes[0].Title.Text = cbRateUnit.SelectedItem as string;
            lcuFrictionCurves0.ViewXY.YAxes[0].Title.Text = cbPressureLossUnit.SelectedItem as string;

            if (fluidTemp.RheologyData.Count == 0) return;

            // An empty diameter box is filled with 3 inch, expressed in the selected diameter
            // unit, so the chart always has a pipe to draw against.
            if (string.IsNullOrEmpty(tbDiameter.Text))
            {
                // For example, with millimetres selected the box would show 76.2. The text is
                // written with ToString and is not rounded.
                double dia = 3.0;
                unitConverter.TryCalculateValue(dia, "inch", diameterUnits[cbDiameterUnit.SelectedIndex][0], out dia);
                tbDiameter.Text = dia.ToString();
            }

            // The diameter is parsed with ConvertDouble, the same parser that CheckData uses for
            // numbers.
            double od = 0.0;
            if (ConvertDouble.TryConvertToDouble(tbDiameter.Text, out od))
            {
                // od is reused: it holds the typed value, then the same value in the calculation
                // diameter unit. It is converted back at line 865 only for the series title,
                // rounded to 2 decimals.
                unitConverter.TryCalculateValue(od, diameterUnits[cbDiameterUnit.SelectedIndex][0], BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, out od);
                tbDiameter.Foreground = Brushes.Black;
            }
            else
            {
                // Red text marks a diameter that cannot be parsed, and the chart stays empty until
                // the text is fixed.
                tbDiameter.Foreground = Brushes.Red;
                return;
            }
            // A zero or negative diameter leaves the chart with no series, because the old series
            // were already cleared above.
            if (od <= 0.0) return;

            // density stays 0.0 when the density text does not parse, and that 0 is what the
            // Reynolds and pressure-drop calls receive.
            double density = 0.0;
            // Before the density text is read, it is converted from the stored density unit to the
            // unit now selected in the combo. The result is then treated as being in
            // settings.units.DensityUnit, which the combo handler keeps equal to that selection.
            ConvertFluidDensity(tbFluidDensity2, settings.units.DensityUnit, densityUnits[cbFluidDensityUnit.SelectedIndex][0]);
            if (ConvertDouble.TryConvertToDouble(tbFluidDensity2.Text, out var rh_dens))
            {
                unitConverter.TryCalculateValue(rh_dens, settings.units.DensityUnit, BottomHoleSettings.Units.CALC_DENSITY_UNIT, out density);
            }

            // Time is not copied into these plotting rows, because the curves do not use it.
            List<RheologyDataType> rhdat = new List<RheologyDataType>();
            for (int i = 0; i < fluidTemp.RheologyData.Count; i++)
            {
                RheologyDataType rhdatTemp = new RheologyDataType();
                double viscIndex = 0.0;
                // Kvp and Cp in the grid are held in the display units chosen in the combos. Each
                // row is copied and converted to calculation units for plotting, so the grid
                // values stay unchanged. Np has no unit and is copied as is.
                unitConverter.TryCalculateValue(fluidTemp.RheologyData[i].Kvp, viscConsIndUnits[cbViscoIndexUnit.SelectedIndex][0], BottomHoleSettings.Units.CALC_VISCOSITY_CONS_INDEX_UNIT, out viscIndex);
                rhdatTemp.Kvp = viscIndex;
                unitConverter.TryCalculateValue(fluidTemp.RheologyData[i].Cp, polConcUnits[cbPolymerConcentrationUnit.SelectedIndex][0], BottomHoleSettings.Units.CALC_POLYMER_CONCENTRATION_UNIT, out viscIndex);
                rhdatTemp.Cp = viscIndex;
                rhdatTemp.Np = fluidTemp.RheologyData[i].Np;
                rhdat.Add(rhdatTemp);
            }

            double[] flowRates = new double[100];
            double minRate = 0.05;
            double maxRate = 20.0;
            // 100 evenly spaced rates from 0.05 up to just under 20 in calculation units. The step
            // is 19.95/100 = 0.1995, so the last rate is 0.05 + 99·0.1995 = 19.8005, and 20 itself
            // is never reached.
            for (int i = 0; i < flowRates.Length; i++) flowRates[i] = minRate + (double)i / flowRates.Length * (maxRate - minRate);

            // The bounds start at 1, so the axis limits grow or shrink from 1 in whole factors of
            // 10.
            double minX = 1;
            double maxX = 1;
            double minY = 1;
            double maxY = 1;

            double maxRe = 0;
            double diameter = 0.0;
            // The diameter goes back to the display unit only for the legend text, rounded to 2
            // decimals.
            unitConverter.TryCalculateValue(od, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, diameterUnits[cbDiameterUnit.SelectedIndex][0], out diameter);
            string unit = dictionary.ExcludeTranslation(diameterUnits[cbDiameterUnit.SelectedIndex][1], diameterUnits[cbDiameterUnit.SelectedIndex][0]);
            diameter = Math.Round(diameter, 2);

            // j counts all grid rows, skipped ones included, so the "(n)" in a legend entry is the
            // row's position in the grid.
            for (int j = 0; j < rhdat.Count; j++)
            {
                RheologyDataType rh = rhdat[j];
                string msg = "";
                // Rows with n' or K' at or below zero are skipped rather than stopping the whole
                // chart, so the other rows still plot.
                if (CheckParameters(rh, out msg))
                {

                    LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries pls = new LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries();
                    pls.Title.Text = diameter.ToString() + " [" + unit + "] (" + (j + 1).ToString() + ")";

                    LightningChartLib.WPF.Charting.SeriesPoint[] sp = new LightningChartLib.WPF.Charting.SeriesPoint[flowRates.Length];

                    for (int i = 0; i < flowRates.Length; i++)
                    {
                        var flRate = 0.0;
                        // X is the rate in the selected display unit, while every calculation
                        // below uses flowRates[i] in calculation units.
                        unitConverter.TryCalculateValue(flowRates[i], BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, rateUnits[cbRateUnit.SelectedIndex][0], out flRate);
                        sp[i].X = flRate;


                        // Velocity, Reynolds number and pressure drop are computed in calculation
                        // units, from the calculation-unit rate, the calculation-unit diameter od
                        // and the density. Only the plotted X and Y values are converted to the
                        // selected display units.
                        double velocity = WellboreCalc.Velocity_m_s(flowRates[i], new WellParameters.WellTubularDataPoint { innerDiameter = od }, WellboreData.PumpingMode.STANDARD);
                        double Re = dmslib.WellboreCalc.GetReynoldsNumber(rh, od, velocity, density);
                        double f = dmslib.WellboreCalc.FrictionFactor(Re, rh.Np);

                        // This keeps only the value from the last rate of the last series and is
                        // not read anywhere in this method.
                        maxRe = Re;

                        // The result is treated as being in CALC_PRESSURE_LOSS_UNIT when it is
                        // converted for display below.
                        double dp = dmslib.WellboreCalc.GetPressureDropFromRheologyData_bar_m(rh, od, velocity, density, Re, 1, 1, 1);
                        double pressUnit = 0.0;
                        unitConverter.TryCalculateValue(dp, BottomHoleSettings.Units.CALC_PRESSURE_LOSS_UNIT, pressureLossUnits[cbPressureLossUnit.SelectedIndex][0], out pressUnit);

                        sp[i].Y = pressUnit;
                    }

                    pls.AddPoints(sp, false);
                    // Colours cycle through the 10 defaults by series count, so skipped rows do
                    // not leave gaps in the colour order and the 11th series reuses red.
                    pls.LineStyle.Color = defaultLineColors[lcuFrictionCurves0.ViewXY.PointLineSeries.Count % 10];
                    lcuFrictionCurves0.ViewXY.PointLineSeries.Add(pls);

                    // The bounds are set again from each accepted series' first point, so the
                    // final range is derived from the last plotted series, widened by the decade
                    // loop below.
                    minX = pls.Points[0].X;
                    maxX = pls.Points[0].X;
                    minY = pls.Points[0].Y;
                    maxY = pls.Points[0].Y;
                    // Example: rates from 0.05 to 19.8 starting from minX = maxX = 1 give minX =
                    // 0.1 and maxX = 10, then 100, so the X axis spans 0.1 to 100.
                    for (int tt = 0; tt < pls.PointCount; tt++)
                    {
                        var p = pls.Points[tt];
                        while (p.X < minX) minX /= 10;
                        while (p.X > maxX) maxX *= 10;
                        while (p.Y < minY) minY /= 10;
                        while (p.Y > maxY) maxY *= 10;
                    }
                }
            }
            // With no accepted series, the axes keep their previous range.
            if (lcuFrictionCurves0.ViewXY.PointLineSeries.Count > 0)
            {
                lcuFrictionCurves0.ViewXY.XAxes[0].SetRange(minX, maxX);
                lcuFrictionCurves0.ViewXY.YAxes[0].SetRange(minY, maxY);
            }
        }

        private void lcuFrictionCurves_MouseDoubleClick0(object sender, MouseButtonEventArgs e)
        {
            DisplayRheologyParametersOnChart();
        }



        /// <summary>
        /// The new row is all zeros and fails CheckParameters, so it draws nothing until Diameter,
        /// P2 and P3 are filled in.
        /// </summary>
        private void btnAddFluidParameters_Friction_Click(object sender, RoutedEventArgs e)
        {
            fluidTemp.FrictionData.Add(new FrictionDataType());
            RefreshList();
        }

        /// <summary>
        /// Only a selected row is removed. RefreshList redraws the grid and the chart, and it
        /// updates the button.
        /// </summary>
        private void btnRemoveFluidParameters_Friction_Click(object sender, RoutedEventArgs e)
        {
            FrictionDataType fr = dgFrictionData.SelectedItem as FrictionDataType;
            if (fr != null)
            {
                fluidTemp.FrictionData.Remove(fr);
                RefreshList();
                EnableDisableButtons();
                DisplayFrictionParametersOnChart();
            }
        }



        private void cbDiameter_DropDownClosed(object sender, EventArgs e)
        {
            // Every friction unit combo converts all three quantities from settings to the current
            // selections, then records only its own unit. The other quantities convert onto their
            // own unit and do not change.
            RecalculateFluidDataFr(fluidTemp, settings.units.InnerDiameterUnit, diameterUnits[cbDiameter.SelectedIndex][0], settings.units.VolumeFlowRateUnit, rateUnits[cbP1X.SelectedIndex][0], settings.units.PressureLossUnit, pressureLossUnits[cbP1Y.SelectedIndex][0]);
            settings.units.InnerDiameterUnit = diameterUnits[cbDiameter.SelectedIndex][0];
        }

        /// <summary>
        /// Works like the rheology density handler: the box is converted from the stored unit to
        /// the new selection, and only then is the new unit recorded.
        /// </summary>
        private void cbFluidDensityUnit2_DropDownClosed(object sender, EventArgs e)
        {
            ConvertFluidDensity(tbFluidDensity3, settings.units.DensityUnit, densityUnits[cbFluidDensityUnit2.SelectedIndex][0]);
            settings.units.DensityUnit = densityUnits[cbFluidDensityUnit2.SelectedIndex][0];
        }
        /// <summary>
        /// Example: choosing index 2 in cbP3X sets all three rate combos to 2, and the conversion
        /// then reads cbP1X, which is now 2.
        /// </summary>
        private void cbPX_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            // The three flow-rate point combos are kept on one unit, so the combo that was changed
            // sets the other two.
            cbP1X.SelectedIndex = cb.SelectedIndex;
            cbP2X.SelectedIndex = cb.SelectedIndex;
            cbP3X.SelectedIndex = cb.SelectedIndex;

            RecalculateFluidDataFr(fluidTemp, settings.units.InnerDiameterUnit, diameterUnits[cbDiameter.SelectedIndex][0], settings.units.VolumeFlowRateUnit, rateUnits[cbP1X.SelectedIndex][0], settings.units.PressureLossUnit, pressureLossUnits[cbP1Y.SelectedIndex][0]);
            settings.units.VolumeFlowRateUnit = rateUnits[cbP1X.SelectedIndex][0];
        }

        /// <summary>
        /// Mirrors cbPX_DropDownClosed for the three pressure-loss combos. cbP1Y supplies the new
        /// unit for the conversion.
        /// </summary>
        private void cbPY_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            cbP1Y.SelectedIndex = cb.SelectedIndex;
            cbP2Y.SelectedIndex = cb.SelectedIndex;
            cbP3Y.SelectedIndex = cb.SelectedIndex;

            RecalculateFluidDataFr(fluidTemp, settings.units.InnerDiameterUnit, diameterUnits[cbDiameter.SelectedIndex][0], settings.units.VolumeFlowRateUnit, rateUnits[cbP1X.SelectedIndex][0], settings.units.PressureLossUnit, pressureLossUnits[cbP1Y.SelectedIndex][0]);
            settings.units.PressureLossUnit = pressureLossUnits[cbP1Y.SelectedIndex][0];
        }

        private void dgFrictionData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableButtons();
        }

        /// <summary>
        /// Ending a cell edit redraws the friction chart from fluidTemp's rows.
        /// </summary>
        private void dgFrictionData_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DisplayFrictionParametersOnChart();
        }
        private void dgFrictionData_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
                DisplayFrictionParametersOnChart();
        }

        private void dgFrictionData_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DisplayFrictionParametersOnChart();
        }
        /// <summary>
        /// Checks Diameter, then P2 and P3, then the order of the X values. The first failure found
        /// decides the message.
        /// </summary>
        private bool CheckParameters(FrictionDataType fr, out string errorMsg)
        {
            errorMsg = "";
            if (fr.Diameter <= 0)
            {
                errorMsg = dictionary.Translate("Diameter") + " <= 0!";
                return false;
            }
            if (fr.P2X <= 0)
            {
                errorMsg = "P2X <= 0!";
                return false;
            }
            if (fr.P2Y <= 0)
            {
                errorMsg = "P2Y <= 0!";
                return false;
            }
            if (fr.P3X <= 0)
            {
                errorMsg = "P3X <= 0!";
                return false;
            }
            if (fr.P3Y <= 0)
            {
                errorMsg = "P3Y <= 0!";
                return false;
            }
            // P2 and P3 are required and must have rising X. P1 is optional and is checked only
            // when both its X and Y are non-zero.
            if (fr.P3X <= fr.P2X)
            {
                errorMsg = "P3X <= P2X!";
                return false;
            }
            // Example: P1 = (0, 5) skips this check, while P1 = (4, 5) with P2X = 3 fails with
            // "P2X <= P1X!".
            if (fr.P1X != 0 && fr.P1Y != 0)
            {
                if (fr.P2X <= fr.P1X)
                {
                    errorMsg = "P2X <= P1X!";
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Plots each valid friction row as a line through its given points in the display units,
        /// with no calculation. Rows that fail CheckParameters are skipped without a message.
        /// </summary>
        private void DisplayFrictionParametersOnChart()
        {
            lcuFrictionCurves.ViewXY.PointLineSeries.Clear();
            lcuFrictionCurves.Title.Text = tbFluidName.Text;
            // All three rate combos and all three pressure-loss combos share one unit, so the P1
            // combos give the axis labels.
            lcuFrictionCurves.ViewXY.XAxes[0].Title.Text = cbP1X.SelectedItem as string;
            lcuFrictionCurves.ViewXY.YAxes[0].Title.Text = cbP1Y.SelectedItem as string;

            if (fluidTemp.FrictionData.Count == 0) return;

            double minX = 1;
            double maxX = 1;
            double minY = 1;
            double maxY = 1;

            for (int i = 0; i < fluidTemp.FrictionData.Count; i++)
            {
                FrictionDataType fr = fluidTemp.FrictionData[i];
                string msg = "";
                if (CheckParameters(fr, out msg))
                {

                    LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries pls = new LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries();
                    // The legend shows the row's diameter with the label of the current diameter
                    // unit, as the grid holds it.
                    pls.Title.Text = fr.Diameter.ToString() + " [" + (string)cbDiameter.SelectedItem + "]";

                    LightningChartLib.WPF.Charting.SeriesPoint[] sp = null;
                    // When P1 has positive X and Y the curve has three points; otherwise it is
                    // drawn through P2 and P3 only. A negative P1 passes the validation above but
                    // is not plotted.
                    if (fr.P1X > 0 && fr.P1Y > 0)
                        sp = new LightningChartLib.WPF.Charting.SeriesPoint[3];
                    else
                        sp = new LightningChartLib.WPF.Charting.SeriesPoint[2];

                    if (sp != null)
                    {
                        if (sp.Length > 2)
                        {
                            sp[0].X = fr.P1X;
                            sp[0].Y = fr.P1Y;
                            sp[1].X = fr.P2X;
                            sp[1].Y = fr.P2Y;
                            sp[2].X = fr.P3X;
                            sp[2].Y = fr.P3Y;
                        }
                        else
                        {
                            sp[0].X = fr.P2X;
                            sp[0].Y = fr.P2Y;
                            sp[1].X = fr.P3X;
                            sp[1].Y = fr.P3Y;
                        }

                        pls.AddPoints(sp, false);
                        // The colour index is the number of series already added, so rows that
                        // were skipped do not use up colours.
                        pls.LineStyle.Color = defaultLineColors[lcuFrictionCurves.ViewXY.PointLineSeries.Count % 10];

                        lcuFrictionCurves.ViewXY.PointLineSeries.Add(pls);

                        // Unlike the rheology chart, the bounds are not reset for each series, so
                        // they cover every plotted row. Example: points (50, 2) and (200, 8) give
                        // X 1 to 1000 and Y 1 to 10.
                        for (int tt = 0; tt < pls.PointCount; tt++)
                        {
                            var p = pls.Points[tt];
                            while (p.X < minX) minX /= 10;
                            while (p.X > maxX) maxX *= 10;
                            while (p.Y < minY) minY /= 10;
                            while (p.Y > maxY) maxY *= 10;
                        }
                    }
                }
            }
            // The axis range changes only when at least one row was valid.
            if (lcuFrictionCurves.ViewXY.PointLineSeries.Count > 0)
            {
                lcuFrictionCurves.ViewXY.XAxes[0].SetRange(minX, maxX);
                lcuFrictionCurves.ViewXY.YAxes[0].SetRange(minY, maxY);
            }
        }

        /// <summary>
        /// A double click redraws the friction chart and resets its range.
        /// </summary>
        private void lcuFrictionCurves_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DisplayFrictionParametersOnChart();
        }


        /// <summary>
        /// Each call builds a new, separate chart with a log-scaled X and Y axis, one legend box
        /// and dotted grids. The constructor calls it once for each tab.
        /// </summary>
        LightningChartLib.WPF.Charting.LightningChart CreateChart()
        {
            LightningChartLib.WPF.Charting.LightningChart lnch = new LightningChartLib.WPF.Charting.LightningChart();
            // A black-on-white theme with a transparent control background, so the window shows
            // through around the chart area.
            lnch.ColorTheme = LightningChartLib.WPF.Charting.ColorTheme.BlackOnWhite;
            lnch.Background = Brushes.Transparent;

            lnch.Title.Visible = true;
            lnch.Title.Color = Colors.Black;
            lnch.Title.AllowUserInteraction = false;
            lnch.Title.AllowDragging = false;

            lnch.Margin = new Thickness(10, 10, 10, 0);

            lnch.ChartBackground.Color = System.Windows.Media.Color.FromArgb(255, 240, 240, 240);
            lnch.ChartBackground.GradientFill = LightningChartLib.WPF.Charting.GradientFill.Solid;
            // The renderer device type comes from a numeric option in mainData, cast straight to
            // the enum.
            lnch.ChartRenderOptions.DeviceType = (LightningChartLib.WPF.Charting.RendererDeviceType)mainData.ChartRenderOption;

            // Border
            lnch.ViewXY.Border.Color = Colors.LightGray;
            //----  2D view.  ----
            lnch.ViewXY.GraphBackground.Color = Colors.White;
            lnch.ViewXY.GraphBackground.GradientColor = Colors.White;
            // The primary button zooms, the secondary button pans, and the wheel zooms both axes.
            lnch.ViewXY.ZoomPanOptions.DevicePrimaryButtonAction = LightningChartLib.WPF.Charting.UserInteractiveDeviceButtonAction.Zoom;
            lnch.ViewXY.ZoomPanOptions.DeviceSecondaryButtonAction = LightningChartLib.WPF.Charting.UserInteractiveDeviceButtonAction.Pan;
            lnch.ViewXY.ZoomPanOptions.WheelZooming = LightningChartLib.WPF.Charting.WheelZooming.Both;
            lnch.ViewXY.ZoomPanOptions.MultiTouchZoomEnabled = true;
            // Legend box
            lnch.ViewXY.LegendBoxes[0] = new LightningChartLib.WPF.Charting.Views.ViewXY.LegendBoxXY();
            lnch.ViewXY.LegendBoxes[0].Visible = true;
            lnch.ViewXY.LegendBoxes[0].Position = LightningChartLib.WPF.Charting.LegendBoxPositionXY.TopLeft;
            lnch.ViewXY.LegendBoxes[0].Layout = LightningChartLib.WPF.Charting.LegendBoxLayout.Horizontal;
            lnch.ViewXY.LegendBoxes[0].ShowCheckboxes = false;
            // X-Axis
            lnch.ViewXY.XAxes[0] = new LightningChartLib.WPF.Charting.Axes.AxisX();
            lnch.ViewXY.XAxes[0].Visible = true;
            lnch.ViewXY.XAxes[0].AxisColor = Colors.Black;
            lnch.ViewXY.XAxes[0].LabelsColor = Colors.Black;
            lnch.ViewXY.XAxes[0].ValueType = LightningChartLib.WPF.Charting.AxisValueType.Number;
            // The initial range 0.1..1000 on the log axes applies only until the first series sets
            // its decade range.
            lnch.ViewXY.XAxes[0].Minimum = 0.1;
            lnch.ViewXY.XAxes[0].Maximum = 1000;
            lnch.ViewXY.XAxes[0].AutoFormatLabels = true;
            lnch.ViewXY.XAxes[0].ScrollMode = LightningChartLib.WPF.Charting.XAxisScrollMode.None;
            // The axis uses a log scale, so SetRange needs positive limits. The decade bounds in
            // the Display methods start at 1 and keep them positive for positive data.
            lnch.ViewXY.XAxes[0].ScaleType = LightningChartLib.WPF.Charting.ScaleType.Logarithmic;
            lnch.ViewXY.XAxes[0].LabelsNumberFormat = "0.########";
            lnch.ViewXY.XAxes[0].PanningEnabled = true;
            lnch.ViewXY.XAxes[0].AllowUserInteraction = true;
            lnch.ViewXY.XAxes[0].AllowScrolling = true;

            // Grids
            lnch.ViewXY.XAxes[0].MinorDivCount = 9;
            lnch.ViewXY.XAxes[0].MajorGrid.Color = Colors.Gray;
            lnch.ViewXY.XAxes[0].MajorGrid.Visible = true;
            lnch.ViewXY.XAxes[0].MajorGrid.Pattern = LightningChartLib.WPF.Charting.LinePattern.Dot;
            lnch.ViewXY.XAxes[0].MinorGrid.Color = Colors.Gray;
            lnch.ViewXY.XAxes[0].MinorGrid.Visible = true;
            lnch.ViewXY.XAxes[0].MinorGrid.Pattern = LightningChartLib.WPF.Charting.LinePattern.Dot;
            // Axis title
            lnch.ViewXY.XAxes[0].Title.Color = Colors.Black;
            lnch.ViewXY.XAxes[0].Title.AllowDragging = false;
            lnch.ViewXY.XAxes[0].Title.VerticalAlign = LightningChartLib.WPF.Charting.XAxisTitleAlignmentVertical.Below;
            lnch.ViewXY.XAxes[0].Title.HorizontalAlign = LightningChartLib.WPF.Charting.XAxisTitleAlignmentHorizontal.Left;

            // Y-Axis
            lnch.ViewXY.YAxes[0] = new LightningChartLib.WPF.Charting.Axes.AxisY();
            lnch.ViewXY.YAxes[0].Visible = true;
            lnch.ViewXY.YAxes[0].AxisColor = Colors.Black;
            lnch.ViewXY.YAxes[0].LabelsColor = Colors.Black;
            lnch.ViewXY.YAxes[0].Minimum = 0.1;
            lnch.ViewXY.YAxes[0].Maximum = 1000;
            lnch.ViewXY.YAxes[0].ScaleType = LightningChartLib.WPF.Charting.ScaleType.Logarithmic;
            lnch.ViewXY.YAxes[0].LabelsNumberFormat = "0.########";
            lnch.ViewXY.YAxes[0].LabelsVisible = true;

            lnch.ViewXY.YAxes[0].AutoFormatLabels = true;
            lnch.ViewXY.YAxes[0].ZoomingEnabled = true;
            lnch.ViewXY.YAxes[0].PanningEnabled = true;
            lnch.ViewXY.YAxes[0].AllowScaling = true;
            lnch.ViewXY.YAxes[0].AllowUserInteraction = true;
            lnch.ViewXY.YAxes[0].AllowScrolling = true;
            // Grids
            lnch.ViewXY.YAxes[0].MinorDivCount = 9;
            lnch.ViewXY.YAxes[0].MajorGrid.Color = Colors.Gray;
            lnch.ViewXY.YAxes[0].MajorGrid.Visible = true;
            lnch.ViewXY.YAxes[0].MajorGrid.Pattern = LightningChartLib.WPF.Charting.LinePattern.Dot;
            lnch.ViewXY.YAxes[0].MinorGrid.Color = Colors.Gray;
            lnch.ViewXY.YAxes[0].MinorGrid.Visible = true;
            lnch.ViewXY.YAxes[0].MinorGrid.Pattern = LightningChartLib.WPF.Charting.LinePattern.Dot;
            lnch.ViewXY.YAxes[0].ScaleNibs.Color = Colors.Transparent;
            // Ticksettings        
            lnch.ViewXY.YAxes[0].MajorDivTickStyle.Color = Colors.Black;
            lnch.ViewXY.YAxes[0].MajorDivTickStyle.Visible = true;
            lnch.ViewXY.YAxes[0].MajorDivTickStyle.Alignment = LightningChartLib.WPF.Charting.Alignment.Outside;
            // Transparent minor ticks hide them while the minor grid lines stay visible.
            lnch.ViewXY.YAxes[0].MinorDivTickStyle.Color = Colors.Transparent;
            // Axis title
            lnch.ViewXY.YAxes[0].Title.Color = Colors.Black;
            lnch.ViewXY.YAxes[0].Title.Angle = 90.0;
            lnch.ViewXY.YAxes[0].Title.AllowDragging = false;
            lnch.ViewXY.YAxes[0].Title.HorizontalAlign = LightningChartLib.WPF.Charting.YAxisTitleAlignmentHorizontal.Right;
            lnch.ViewXY.YAxes[0].Title.VerticalAlign = LightningChartLib.WPF.Charting.YAxisTitleAlignmentVertical.Top;

            return lnch;
        }
    }
}
