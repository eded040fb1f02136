namespace DataViewer
{
    // Colour themes of the views; same order as SetBackgroundStyle (dark, gray, blue, print view).
    public enum ColorThemeEnum { LCD_ChromeBlack = 0, Gray = 1, Blue = 2, WhiteBackground = 3, NumberOfModes = 4 }
}
