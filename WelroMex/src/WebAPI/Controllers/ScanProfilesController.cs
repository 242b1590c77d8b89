/*
 * Serves read-only GET endpoints for scan profiles under api/scanprofiles, and only to
 * authenticated callers. Each action builds its own AutoMapper mapper and asks IScanProfileService
 * for the full list of profiles. Where an id is given, the action filters that list in memory and
 * maps the match to the API model types. Ids arrive as strings and must parse as Guids, otherwise
 * the caller gets a 400.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using WelroMex.Administration.ScanProfiles;
using WelroMex.WebAPI.Administration.ScanProfiles.Models;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.WebAPI.Controllers
{
    [RoutePrefix("api/scanprofiles")]
    [Authorize]
    public class ScanProfilesController : ApiController
    {
        private readonly IScanProfileService _scanProfileService;
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<ScanProfilesController>();

        public ScanProfilesController(IScanProfileService scanProfileService)
        {
            _scanProfileService = scanProfileService;
        }

        [HttpGet]
        [Route("profiles")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried scan profiles", typeof(IEnumerable<ScanProfile>))]
        public async Task<IHttpActionResult> GetProfiles()
        {
            // A new configuration and mapper are built on every request, so no mapper state is
            // shared between calls.
            var config = new MapperConfiguration(expression => {});
            var mapper = config.CreateMapper();

            // The service returns the whole set of profiles, and the response maps all of them.
            var profileModel = _scanProfileService.GetScanProfiles().AsEnumerable();

            var response = mapper.Map<IEnumerable<Administration.ScanProfiles.Models.ScanProfile>>(profileModel);

            return Ok(response);
        }
        
        [HttpGet]
        [Route("profiles/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried scan profile", typeof(ScanProfile))]
        public async Task<IHttpActionResult> GetProfile(string id)
        {
            var config = new MapperConfiguration(expression => {});
            var mapper = config.CreateMapper();
            
            // Parsing comes before the service call, so a malformed id such as "abc" gets 400
            // without touching the service.
            if (!Guid.TryParse(id, out var profileId))
            {
                return BadRequest("Invalid Id");;
            }

            // SingleOrDefault yields null when no profile has this id. It throws when two or more
            // profiles share the id.
            var scanProfile = _scanProfileService.GetScanProfiles().SingleOrDefault(a => a.Id == profileId);
            
            var response = mapper.Map<Administration.ScanProfiles.Models.ScanProfile>(scanProfile);

            return Ok(response);
        }

        [HttpGet]
        [Route("profiles/{id}/settings")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried scan profile settings", typeof(ScanSettings))]
        public async Task<IHttpActionResult> GetScanSettings(string id)
        {
            var config = new MapperConfiguration(expression => { });
            var mapper = config.CreateMapper();

            if (!Guid.TryParse(id, out var profileId))
            {
                return BadRequest("Invalid Id");
            }

            // The null-conditional operator gives null in two cases: no profile matches, or the
            // matched profile has no settings. The check below turns either case into a 404.
            var scanSettings = _scanProfileService.GetScanProfiles().SingleOrDefault(a => a.Id == profileId)
                ?.ScanSettings;

            if (scanSettings is null)
            {
                return NotFound();
            }

            var response = mapper.Map<Administration.ScanProfiles.Models.ScanSettings>(scanSettings);

            return Ok(response);
        }
    }
}
