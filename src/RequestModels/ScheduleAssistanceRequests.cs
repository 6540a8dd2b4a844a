namespace GalvoLin.RequestModels
{
    public class SARequest
    {
        public string search_date { get; set; } = string.Empty;
    }

    /// <summary>
    /// schedule and proj_schedule are JSON strings handed to SaRepo.CreateSchedule as they are.
    /// </summary>
    public class CreateSARequest
    {
        public string schedule { get; set; } = string.Empty;
        public string proj_schedule { get; set; } = string.Empty;
        public string week_end_date { get; set; } = string.Empty;
    }
}
