/// <summary>
/// The payload of a request to the backend: ServerDataManager.AddMessage sends its public fields as the "Msg" of the request.
/// </summary>
public class CardMessageRequest
{
}
