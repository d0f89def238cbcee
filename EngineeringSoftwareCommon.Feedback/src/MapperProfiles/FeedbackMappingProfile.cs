/*
 * Lets AutoMapper copy the API's upload DTO into SasForFeedbackUpload, matching properties by
 * name.
 */
using AutoMapper;
using EngineeringSoftwareCommon.Feedback.FeedbackApiClient;

namespace EngineeringSoftwareCommon.Feedback.MapperProfiles
{
    public class FeedbackMappingProfile : Profile
    {
        public FeedbackMappingProfile()
        {
            CreateMap<SasForFeedbackUploadDto, SasForFeedbackUpload>();
        }
    }
}
