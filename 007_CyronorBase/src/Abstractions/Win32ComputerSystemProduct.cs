/*
 * Holds the product name of the computer system.
 */
namespace Cyronor.Base.Abstractions
{
    public class Win32ComputerSystemProduct
    {
        public string Name { get; set; }
    }
}
