/*
 * Platform hook that dials the given phone number.
 */
namespace SymeFen.Core.Interfaces
{
    public interface IPhoneDialer
    {
        void DialNumber(string number);
    }
}
