namespace GalvoLin.RequestModels
{
    /// <summary>
    /// Single-id payload shared by BackroomController and TransactionController.
    /// </summary>
    public class GeneralFormRequest
    {
        public string id { get; set; } = string.Empty;
    }
}
