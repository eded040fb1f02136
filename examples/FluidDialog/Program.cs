// WellboreView3D example (Windows): a window whose button opens AddOrEditFluid for a new rheology fluid.
// Argument: the DMS config file (its SQL settings name the server holding the UnitConverter table).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using dct;
using dmslib;

class Program : Window
{
    readonly MainData mainData;
    /// <summary>
    /// Reads Application.Current, so Main must create the Application before constructing Program.
    /// </summary>
    readonly LngDictionary dictionary = new LngDictionary(Application.Current.Resources);
    readonly BottomHoleSettings settings = new BottomHoleSettings();
    readonly List<FluidTableType.FluidType> fluids = new List<FluidTableType.FluidType>();

    Program(MainData mainData)
    {
        this.mainData = mainData;
        // Replaces the application resources with the dictionary for the configured language,
        // before any text is shown.
        Application.Current.Resources = dictionary.SetLanguage(mainData.language);
        var button = new Button { Content = "Add fluid", Margin = new Thickness(20) };
        button.Click += (s, e) =>
        {
            var fluid = new FluidTableType.FluidType("", FluidTableType.FluidDescriptions.RHEOLOGY_DATA, null, null, 1.0, 1.0, 1000.0);
            var dialog = new WellboreView3D.AddOrEditFluid(fluid, FluidTableType.FluidDescriptions.RHEOLOGY_DATA, mainData, dictionary, settings) { Owner = this };
            // Only a confirmed dialog adds the edited fluid, but the title shows the count either
            // way.
            if (dialog.ShowWindow(out FluidTableType.FluidType edited))
                fluids.Add(edited);
            Title = fluids.Count + " fluid(s)";
        };
        Content = button;
        SizeToContent = SizeToContent.WidthAndHeight;
    }

    [STAThread]
    static void Main(string[] args)
    {
        var app = new Application();
        // A missing argument or a config that loads as null shows the usage message and ends the
        // program.
        MainData mainData = args.Length > 0 ? new SaveLoadMainData().Load(args[0]) : null;
        if (mainData == null) { MessageBox.Show("usage: FluidDialog <DMS config file>"); return; }
        app.Run(new Program(mainData));
    }
}
