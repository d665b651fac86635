/*
 * WCF contract for storing whiteboards by key and by owner login. It updates a whiteboard from its
 * state, removes one board or all of an owner's boards, checks whether a board or an owner's board
 * exists, and lists the logins that own boards.
 */
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IWhiteboardManagement
    {
        string[] LoginsWithWhiteboards { [OperationContract] get; }

        [OperationContract]
        void UpdateWhiteboard(WhiteboardState boardState);

        [OperationContract]
        void RemoveWhiteboard(WhiteboardKey boardKey);

        [OperationContract]
        void RemoveWhiteboardsFor(string ownerLogin);

        [OperationContract]
        bool DoesWhiteboardExist(WhiteboardKey boardKey);

        [OperationContract]
        bool DoesWhiteboardExistForOwner(string ownerLogin);
    }
}
