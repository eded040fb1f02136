using System.Windows;

namespace DataViewer
{
    // Created with the application resources; SetResource is told each colour theme set. Nothing is read back.
    public class MyStyles
    {
        public MyStyles(ResourceDictionary r)
        {
        }

        public void SetResource(int colorTheme)
        {
        }
    }
}
