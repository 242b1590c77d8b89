/*
 * Returns the detail of one indexing item. The item is looked up in the indexing read model
 * together with its queue and file, and the caller must hold View permission on that queue. The
 * stored file then supplies the name and metadata, which are mapped into an ItemModel.
 */
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetItemDetailHandler : IRequestHandler<GetItemDetail, ItemModel>
    {
        private readonly IFileStorageRepository _fileStorage;
        private readonly IndexingReadContext _indexingRead;
        private readonly IPermissionsService _permissions;
        private readonly IMapper _mapper;

        public GetItemDetailHandler(IFileStorageRepository fileStorage, IndexingReadContext indexingRead, IPermissionsService permissions)
        {
            _fileStorage = fileStorage;
            _indexingRead = indexingRead;
            _permissions = permissions;

            // Each handler instance builds its own mapper holding only the metadata profile, which
            // is used for the Metadata array below.
            _mapper = new MapperConfiguration(config => config.AddProfile<MetadataProfile>()).CreateMapper();
        }

        #region Implementation of IRequestHandler<in GetItemDetail,ItemModel>
        public async Task<ItemModel> Handle(GetItemDetail request, CancellationToken cancellationToken)
        {
            // An id that is not a GUID and an id with no matching item both end in
            // ArgumentException, so callers cannot tell the two cases apart.
            if (!Guid.TryParse(request.ItemId, out var itemId))
                throw new ArgumentException();

            // Queue and File are included because the permission check reads item.Queue.Id and the
            // storage lookup reads item.File.Id.
            var item = await _indexingRead.Items
                .Include(i => i.Queue)
                .Include(dto => dto.File)
                .FirstOrDefaultAsync(i => i.Id == itemId, cancellationToken);

            if (item == null)
                throw new ArgumentException();

            // Permission is checked against the item's queue, not the item itself.
            if (!_permissions.Authorize(request.User, IndexingResource.ForQueue(item.Queue.Id), IndexingOperations.Queue.View))
                throw new SecurityException();

            var file = _fileStorage.Get(item.File.Id);

            // "D" gives 32 hex digits in five hyphen-separated groups, and Name comes from the
            // stored file's subject rather than from the read-model file record.
            return (new ItemModel
            {
                Id = item.Id.ToString("D"),
                Name = file.Subject.Name,
                Metadata = _mapper.Map<PriraTor.WebApps.API.Contracts.Shared.Metadata.MetadataItemModel[]>(file.Metadata)
            });
        }
        #endregion
    }
}
