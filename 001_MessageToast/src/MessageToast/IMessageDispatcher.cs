using System.Threading.Tasks;

namespace MessageToast
{
    // IMessageDispatcher interface is used to send toast message.    
    public interface IMessageDispatcher
    {
        // Method to send toast message     
        Task SendToastMessageAsync(int version);
    }
}
