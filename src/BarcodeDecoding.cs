/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace App2
{
    public class BarcodeDecoding
    {
        public BarcodeDecoding()
        {
        }
    }
}
