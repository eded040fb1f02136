using System.Windows;

namespace DataViewer
{
    // Holds the application resources of start-up time and the colour theme the window frame was last set for.
    public class MyStyles
    {
        private ResourceDictionary resources;
        public int colorTheme;

        public MyStyles(ResourceDictionary r)
        {
            resources = r;
        }

        public void SetResource(int colorTheme)
        {
            this.colorTheme = colorTheme;
        }
    }
}
