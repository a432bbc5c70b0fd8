// Stands in for the Google.Apis.Sheets.v4 client, which is not served by the package registry:
// only the service, resources and requests that this build calls, written from those callers.
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4;

/// <summary>The Sheets v4 service: requests go to <see cref="BaseUri"/> plus paths like "v4/spreadsheets/{id}".</summary>
public class SheetsService : BaseClientService
{
    public SheetsService(Initializer initializer) : base(initializer)
    {
        Spreadsheets = new SpreadsheetsResource(this);
        // The initializer's BaseUri wins; without one, Google's address (the core library also
        // applies a configured universe domain to it).
        BaseUri = GetEffectiveUri(BaseUriOverride, "https://sheets.googleapis.com/");
        BatchUri = GetEffectiveUri(null, "https://sheets.googleapis.com/batch");
    }

    public override IList<string> Features => Array.Empty<string>();
    public override string Name => "sheets";
    public override string BaseUri { get; }
    public override string BasePath => "";
    public override string BatchUri { get; }
    public override string BatchPath => "batch";

    public virtual SpreadsheetsResource Spreadsheets { get; }
}

/// <summary>The "spreadsheets" collection.</summary>
public class SpreadsheetsResource
{
    private readonly IClientService _service;

    public SpreadsheetsResource(IClientService service)
    {
        _service = service;
        Values = new ValuesResource(service);
    }

    public virtual ValuesResource Values { get; }

    /// <summary>Returns the spreadsheet with its sheets' properties.</summary>
    public virtual GetRequest Get(string spreadsheetId) => new(_service, spreadsheetId);

    /// <summary>
    /// The library's request also has ranges and includeGridData parameters. This stub sends
    /// neither, so the server's defaults always apply.
    /// </summary>
    public class GetRequest : SheetsRequest<Spreadsheet>
    {
        public GetRequest(IClientService service, string spreadsheetId) : base(service)
        {
            SpreadsheetId = spreadsheetId;
            InitParameters();
        }

        [RequestParameter("spreadsheetId", RequestParameterType.Path)]
        public virtual string SpreadsheetId { get; private set; }

        public override string MethodName => "get";
        public override string HttpMethod => "GET";
        public override string RestPath => "v4/spreadsheets/{spreadsheetId}";

        protected override void InitParameters()
        {
            base.InitParameters();
            AddPath("spreadsheetId");
        }
    }

    /// <summary>The "spreadsheets.values" collection.</summary>
    public class ValuesResource
    {
        private readonly IClientService _service;

        public ValuesResource(IClientService service) => _service = service;

        /// <summary>Reads one range, e.g. "Sheet1" or "Sheet1!A1:C3".</summary>
        public virtual GetRequest Get(string spreadsheetId, string range) => new(_service, spreadsheetId, range);

        /// <summary>Reads the ranges set in <see cref="BatchGetRequest.Ranges"/>.</summary>
        public virtual BatchGetRequest BatchGet(string spreadsheetId) => new(_service, spreadsheetId);

        /// <summary>Writes every value range of the body.</summary>
        public virtual BatchUpdateRequest BatchUpdate(BatchUpdateValuesRequest body, string spreadsheetId) =>
            new(_service, body, spreadsheetId);

        /// <summary>
        /// The library's request also takes majorDimension, valueRenderOption and
        /// dateTimeRenderOption. This stub sends none of them, so values come back with the
        /// server's defaults.
        /// </summary>
        public class GetRequest : SheetsRequest<ValueRange>
        {
            public GetRequest(IClientService service, string spreadsheetId, string range) : base(service)
            {
                SpreadsheetId = spreadsheetId;
                Range = range;
                InitParameters();
            }

            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            [RequestParameter("range", RequestParameterType.Path)]
            public virtual string Range { get; private set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("spreadsheetId");
                AddPath("range");
            }
        }

        /// <summary>
        /// Unlike the library's request, this one has no valueRenderOption or dateTimeRenderOption
        /// parameters.
        /// </summary>
        public class BatchGetRequest : SheetsRequest<BatchGetValuesResponse>
        {
            public BatchGetRequest(IClientService service, string spreadsheetId) : base(service)
            {
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            /// <summary>Sent as one "ranges" query parameter per range.</summary>
            [RequestParameter("ranges", RequestParameterType.Query)]
            public virtual Repeatable<string> Ranges { get; set; }

            [RequestParameter("majorDimension", RequestParameterType.Query)]
            public virtual MajorDimensionEnum? MajorDimension { get; set; }

            public enum MajorDimensionEnum
            {
                [StringValue("DIMENSION_UNSPECIFIED")] DIMENSIONUNSPECIFIED = 0,
                [StringValue("ROWS")] ROWS = 1,
                [StringValue("COLUMNS")] COLUMNS = 2,
            }

            public override string MethodName => "batchGet";
            public override string HttpMethod => "GET";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values:batchGet";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("spreadsheetId");
                AddQuery("ranges");
                AddQuery("majorDimension");
            }
        }

        public class BatchUpdateRequest : SheetsRequest<BatchUpdateValuesResponse>
        {
            public BatchUpdateRequest(IClientService service, BatchUpdateValuesRequest body, string spreadsheetId) : base(service)
            {
                Body = body;
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            private BatchUpdateValuesRequest Body { get; }

            protected override object GetBody() => Body;

            public override string MethodName => "batchUpdate";
            public override string HttpMethod => "POST";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values:batchUpdate";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("spreadsheetId");
            }
        }
    }
}

/// <summary>
/// Base of the requests: the core library builds the HTTP call from the [RequestParameter]
/// properties, each of which must also be declared in InitParameters, which every request's
/// constructor calls last.
/// </summary>
public abstract class SheetsRequest<TResponse> : ClientServiceRequest<TResponse>
{
    /// <summary>
    /// The library's base request also declares the standard query parameters, such as fields, alt,
    /// prettyPrint and quotaUser. This base declares none, so requests built on it cannot set them.
    /// </summary>
    protected SheetsRequest(IClientService service) : base(service)
    {
    }

    protected void AddPath(string name) => RequestParameters.Add(name,
        new Parameter { Name = name, IsRequired = true, ParameterType = "path" });

    protected void AddQuery(string name) => RequestParameters.Add(name,
        new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
}
