using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary> 
    /// This class is used for serialization to be able to manipulate size of IAddressInfo 
    /// before serialization. </summary> 
    internal class AddressInfoWrapper
    {
        private int _size;
        private IAddressInfo _addressInfo;

        /// <summary> 
        /// Creates an AddressInfoWrapper without initializing the size. The size is read from 
        /// the provided IAddressInfo instance. </summary> 
        /// <param name="addressInfo">An instance of IAdressInfo for the symbol the variable 
        /// refrences in the debugger.</param> 
        internal AddressInfoWrapper(IAddressInfo addressInfo)
        {
            _addressInfo = addressInfo;
            // The size is captured once when the wrapper is built; later changes to
            // addressInfo.Size do not reach this wrapper.
            _size = addressInfo.Size;
        }

        /// <summary> 
        /// Creates an AddressInfoWrapper with a defined size instead of overtaking the size 
        /// from the provided IAddressInfo instance. </summary> 
        /// <param name="addressInfo">An instance of IAdressInfo for the symbol the variable 
        /// refrences in the debugger.</param> 
        internal AddressInfoWrapper(IAddressInfo addressInfo, int size)
        {
            _addressInfo = addressInfo;
            _size = size;
        }

        /// <summary> 
        /// Returns the AddressInfo. </summary> 
        internal IAddressInfo AddressInfo { get { return _addressInfo; } }

        /// <summary> 
        /// Returns the size that the variable references in the debugger. </summary> 
        internal int Size { get { return _size; } }
    }
}
