namespace DataViewer
{
    // Created by MainWindow, not used further.
    public class Cryptor
    {
    }
}
