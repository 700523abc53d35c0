/*
 * Sends one configured HTTP call to an external system and records it. ExecuteApiAsync loads the
 * API and system definitions and merges the system's stored, unexpired variables into the caller's
 * variables. When stored variables are missing or close to expiry, it first refreshes
 * authentication through the system's auth API. It then builds the request by filling {name}
 * placeholders in headers, cookies and body, and sends it with retries on 5xx replies. The reply
 * is judged by JSONPath success rules and mined for variables, and on success it is mapped into
 * table rows. One call log object is filled along the way and inserted on both the success and the
 * exception path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.DataInteractionCenters;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters
{
    /// <summary>
    /// Holds no per-call state. Per-call data moves between the private methods through the
    /// variables dictionary and the shared log object.
    /// </summary>
    public class ExternalApiExecutor : DomainService
    {
        private readonly IRepository<ExternalSystem, Guid> _externalSystemRepo;
        private readonly IRepository<ExternalApi, Guid> _externalApiRepo;
        private readonly IRepository<ExternalApiCallLog, Guid> _callLogRepo;
        private readonly IRepository<ExternalSystemVariable, Guid> _variableRepo;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        /// <summary>
        /// Turns a response body into rows grouped by table key; only ProcessDataMappingAsync uses
        /// it.
        /// </summary>
        private readonly ExternalDataMapper _dataMapper;
        /// <summary>
        /// Receives the mapped rows through BatchInsertAsync, one call per table key.
        /// </summary>
        private readonly IDynamicRepository _repository;

        public ExternalApiExecutor(
            IRepository<ExternalSystem, Guid> externalSystemRepo,
            IRepository<ExternalApi, Guid> externalApiRepo,
            IRepository<ExternalApiCallLog, Guid> callLogRepo,
            IRepository<ExternalSystemVariable, Guid> variableRepo,
            IHttpClientFactory httpClientFactory,
            IUnitOfWorkManager unitOfWorkManager,
            ExternalDataMapper dataMapper,
            IDynamicRepository repository)
        {
            _externalSystemRepo = externalSystemRepo;
            _externalApiRepo = externalApiRepo;
            _callLogRepo = callLogRepo;
            _variableRepo = variableRepo;
            _httpClientFactory = httpClientFactory;
            _unitOfWorkManager = unitOfWorkManager;
            _dataMapper = dataMapper;
            _repository = repository;
        }

        /// <summary>
        /// 执行外部接口调用
        /// </summary>
        public async Task<ExternalApiCallResult> ExecuteApiAsync(
            Guid apiId,
            Dictionary<string, object> variables = null)
        {
            // A null argument becomes an empty dictionary because stored system variables are
            // written into it later. A dictionary passed by the caller is changed in place.
            variables ??= new Dictionary<string, object>();

            // 1. 加载接口信息
            var api = await _externalApiRepo.GetAsync(apiId);
            // These loads are outside the try block, so a missing API or system propagates to the
            // caller and no call log is written.
            var system = await _externalSystemRepo.GetAsync(api.ExternalSystemId);

            // 2. 初始化调用日志
            var log = CreateCallLog(apiId, system.Id);
            var startTime = DateTime.UtcNow;

            // Exceptions from variable loading, auth refresh, request building, sending or data
            // mapping are turned into a failed result plus a logged failure instead of being
            // thrown.
            try
            {
                // 3. 准备请求并执行
                var result = await ExecuteApiWithAuthenticationAsync(
                    api, system, variables, log);

                // Duration covers the whole flow, including any auth refresh and data mapping, not
                // just the HTTP exchange.
                log.Duration = DateTime.UtcNow - startTime;
                await _callLogRepo.InsertAsync(log);
                // LogId is assigned again after the insert, since the value copied into the result
                // earlier was read before the log was stored.
                result.LogId = log.Id;

                return result;
            }
            catch (Exception ex)
            {
                return await HandleApiExceptionAsync(ex, log, startTime);
            }
        }

        /// <summary>
        /// The log starts with only its two ids and a zero duration. Later steps fill request,
        /// response, retry and success fields on this same object before the single insert.
        /// </summary>
        private ExternalApiCallLog CreateCallLog(Guid apiId, Guid systemId)
        {
            return new ExternalApiCallLog
            {
                ExternalApiId = apiId,
                ExternalSystemId = systemId,
                Duration = TimeSpan.Zero
            };
        }

        // 统一执行接口请求方法（包含鉴权处理）
        private async Task<ExternalApiCallResult> ExecuteApiWithAuthenticationAsync(
            ExternalApi api,
            ExternalSystem system,
            Dictionary<string, object> variables,
            ExternalApiCallLog log)
        {
            // 1. 加载系统变量
            await LoadSystemVariablesAsync(system, variables);

            // 2. 检查并刷新鉴权
            var wasRefreshed = await CheckAndRefreshAuthenticationAsync(
                system, variables, log);

            // 3. 准备并发送请求
            using var requestMessage = BuildRequestMessage(api, system, variables);
            // The request is logged before sending, so the log shows the first attempt's URL,
            // headers and body even if every send fails.
            await PopulateRequestLogInfoAsync(requestMessage, log);

            // Retry settings come from the API definition. A 4xx reply is returned at once, while
            // a 5xx reply is retried.
            using var response = await SendRequestWithRetryAsync(
                requestMessage, api.MaxRetries, api.RetryIntervalMs, log);

            // The body is read into the log once, and every later step (success check, extraction,
            // mapping, result) reads it from log.ResponseBody.
            await PopulateResponseLogInfoAsync(response, log);

            // 4. 验证并处理响应
            var success = CheckApiSuccess(api, log.ResponseBody);
            // Success depends only on the API's SuccessCheck rules, not on the HTTP status. With
            // no rules, even a 500 reply counts as success.
            log.IsSuccess = success;

            // 5. 提取变量并执行数据映射
            var extractedVars = ExtractVariablesFromResponse(api, log.ResponseBody);
            // For storage, extracted values are stored as strings, with null becoming an empty
            // string. The typed values stay in extractedVars for mapping and the result.
            log.ExtractedVariables = extractedVars.ToDictionary(
                kv => kv.Key,
                kv => kv.Value?.ToString() ?? "");

            DataMappingResult mappingResult = null;
            // Mapping runs only on success and only when the API defines at least one response
            // map; otherwise DataMappingResult stays null.
            if (success && api.ExternalDataResponseMaps != null && api.ExternalDataResponseMaps.Any())
            {
                // 执行数据映射
                mappingResult = await ProcessDataMappingAsync(
                    api, log.ResponseBody, extractedVars);
            }

            return new ExternalApiCallResult
            {
                IsSuccess = success,
                ResponseBody = log.ResponseBody,
                StatusCode = log.StatusCode,
                ExtractedVariables = extractedVars,
                LogId = log.Id,
                WasRefreshed = wasRefreshed,
                DataMappingResult = mappingResult  // 包含数据映射结果
            };
        }

        // 加载系统变量方法
        private async Task LoadSystemVariablesAsync(
            ExternalSystem system,
            Dictionary<string, object> variables)
        {
            // Only variables whose ExpiresAt is null or still in the future are loaded. Expired
            // ones stay stored but are not used for placeholders.
            var savedVariables = await _variableRepo.GetListAsync(
                v => v.ExternalSystemId == system.Id &&
                     (v.ExpiresAt == null || v.ExpiresAt > DateTime.UtcNow));

            foreach (var variable in savedVariables)
            {
                // Stored values overwrite caller-supplied values with the same key, so a stored
                // token wins over one passed in.
                variables[variable.Key] = variable.Value;
            }
        }

        // 检查并刷新鉴权方法
        private async Task<bool> CheckAndRefreshAuthenticationAsync(
            ExternalSystem system,
            Dictionary<string, object> variables,
            ExternalApiCallLog log)
        {
            // Without an auth API configured, no refresh happens even if stored variables have
            // expired.
            if (system.AuthExternalApiId == null ||
                !await NeedAuthenticationRefreshAsync(system, variables))
            {
                return false;
            }

            // This flag is set before the refresh runs, so a log for a failed refresh still shows
            // that one was attempted.
            log.WasRefreshed = true;
            // A failed refresh throws, ending the call through the exception path in
            // ExecuteApiAsync.
            await RefreshAuthenticationAsync(system, variables);

            // 重新加载变量
            await LoadSystemVariablesAsync(system, variables);

            // Reloading after the refresh picks up the values just saved and their new expiry
            // times, so the main request uses the fresh credentials.
            return true;
        }

        // 判断是否需要刷新鉴权方法
        private async Task<bool> NeedAuthenticationRefreshAsync(ExternalSystem system, Dictionary<string, object> variables)
        {
            // Every stored variable of the system is read, including expired ones, not only those
            // produced by authentication.
            var savedVars = await _variableRepo.GetListAsync(v => v.ExternalSystemId == system.Id);
            // 检查是否有过期或即将过期的变量
            if (savedVars.Any(a => a.ExpiresAt <= DateTime.UtcNow.AddMinutes(system.RefreshBufferMinutes.GetValueOrDefault())))
                return true;

            // A system with no stored variables at all is treated as never authenticated and is
            // refreshed.
            return !savedVars.Any();
        }

        // 刷新鉴权方法
        private async Task RefreshAuthenticationAsync(ExternalSystem system, Dictionary<string, object> variables)
        {
            if (system.AuthExternalApiId == null)
            {
                // This guard repeats the caller's null check for any other call path.
                throw new ArgumentException("AuthExternalApiId is not set for the system.");
            }
            var authApi = await _externalApiRepo.GetAsync(system.AuthExternalApiId.Value);

            // The auth request is built from the current variables, so it can use stored or
            // caller-supplied values in its own placeholders.
            var result = await ExecuteAuthRequestAsync(authApi, system, variables);
            if (!result.IsSuccess)
            {
                // The stored ErrorMessage of the auth result is carried into this exception
                // message, which ends up in the call log.
                throw new Exception($"Authentication refresh failed: {result.ErrorMessage}");
            }

            // 保存新的鉴权信息
            await SaveAuthenticationResultAsync(system, result.ExtractedVariables);
        }

        // 执行鉴权请求方法
        private async Task<ExternalApiCallResult> ExecuteAuthRequestAsync(
            ExternalApi authApi,
            ExternalSystem system,
            Dictionary<string, object> variables)
        {
            using var requestMessage = BuildRequestMessage(authApi, system, variables);
            // The auth request is sent once, with no retries, and it is not logged as a separate
            // call.
            using var response = await _httpClientFactory.CreateClient().SendAsync(requestMessage);
            var responseBody = await response.Content.ReadAsStringAsync();

            // As with the main call, auth success is judged only by the auth API's SuccessCheck
            // rules, not by the HTTP status.
            if (!CheckApiSuccess(authApi, responseBody))
            {
                return new ExternalApiCallResult
                {
                    IsSuccess = false,
                    StatusCode = (int)response.StatusCode,
                    ResponseBody = responseBody,
                    ErrorMessage = "Authentication API returned failure"
                };
            }

            var extractedVars = ExtractVariablesFromResponse(authApi, responseBody);
            // Extracted auth variables are persisted here, in addition to the save done by
            // RefreshAuthenticationAsync on the returned result.
            await SaveAuthenticationResultAsync(system, extractedVars);

            return new ExternalApiCallResult
            {
                IsSuccess = true,
                StatusCode = (int)response.StatusCode,
                ResponseBody = responseBody,
                ExtractedVariables = extractedVars
            };
        }

        // 保存鉴权结果方法
        private async Task SaveAuthenticationResultAsync(
            ExternalSystem system,
            Dictionary<string, object> authVariables)
        {
            // The new unit of work commits the variables on its own, so they stay saved even if
            // the main request later fails.
            using var uow = _unitOfWorkManager.Begin(requiresNew: true);

            foreach (var kv in authVariables)
            {
                // Variables are matched by system id and key, so each key is updated in place
                // rather than stored twice.
                var variable = await _variableRepo.FirstOrDefaultAsync(
                    v => v.ExternalSystemId == system.Id && v.Key == kv.Key);

                if (variable == null)
                {
                    variable = new ExternalSystemVariable
                    {
                        ExternalSystemId = system.Id,
                        Key = kv.Key,
                        Value = kv.Value?.ToString() ?? string.Empty,
                        IsPersistent = false
                    };
                }
                else
                {
                    variable.Value = kv.Value?.ToString() ?? string.Empty;
                }

                // 设置过期时间
                variable.ExpiresAt = CalculateExpirationTime(kv, system);

                // The id decides the operation: newly created variables are inserted, and those
                // found in the repository are updated.
                if (variable.Id == Guid.Empty)
                {
                    await _variableRepo.InsertAsync(variable);
                }
                else
                {
                    await _variableRepo.UpdateAsync(variable);
                }
            }

            // If this completion is not reached because an exception occurs, none of the variables
            // from this save are committed.
            await uow.CompleteAsync();
        }


        // 计算过期时间方法
        private DateTime? CalculateExpirationTime(
            KeyValuePair<string, object> variable,
            ExternalSystem system)
        {
            // 检查变量名是否包含过期相关关键字
            if (variable.Key.Equals("expires_in", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(variable.Value?.ToString(), out int expiresIn))
            {
                // Each key's expiry comes from that key alone. An "expires_in" of "7200" makes
                // that variable expire 7200 seconds from now, but a token key saved alongside it
                // does not take that value.
                return DateTime.UtcNow.AddSeconds(expiresIn);
            }
            else if (variable.Key.Equals("expires_at", StringComparison.OrdinalIgnoreCase) &&
                     DateTime.TryParse(variable.Value?.ToString(), out DateTime expireTime))
            {
                // The parsed time is returned as is, without conversion to UTC.
                return expireTime;
            }

            // 使用系统的默认有效期设置
            if (system.AuthValidityMinutes.HasValue)
            {
                // All other keys use the system default. With AuthValidityMinutes 60, a token
                // saved now expires one hour from now.
                return DateTime.UtcNow.AddMinutes(system.AuthValidityMinutes.Value);
            }

            // Null means the variable never expires, so LoadSystemVariablesAsync always loads it
            // and it never triggers a refresh.
            return null;
        }
        /// <summary>
        /// Used for both the main and the auth request; the returned message is owned and disposed
        /// by the caller.
        /// </summary>
        private HttpRequestMessage BuildRequestMessage(
            ExternalApi api,
            ExternalSystem system,
            Dictionary<string, object> variables)
        {
            // 构建完整URL
            var url = $"{system.BaseUrl.TrimEnd('/')}/{api.Path.TrimStart('/')}";

            // 创建请求消息
            var requestMethod = GetHttpMethod(api.HttpMethod);

            // An unsupported RequestType throws from GetHttpMethod before the message is created.
            var request = new HttpRequestMessage(requestMethod, url);

            // 添加基础请求头
            AddHeaders(request, system.BaseRequestHeaders, variables);

            // 添加接口特定请求头（覆盖基础头）
            AddHeaders(request, api.RequestHeaders, variables);

            // 添加基础请求Cookie
            AddCookies(request, system.BaseRequestCookies?.Where(c => api.RequestCookies?.ContainsKey(c.Key) != true).ToDictionary(c => c.Key, c => c.Value), variables);

            // 添加接口特定Cookie（覆盖基础Cookie）
            AddCookies(request, api.RequestCookies, variables);

            // 添加请求体
            if (api.RequestBody != null)
            {
                // GET and DELETE ignore RequestBody, and only POST and PUT carry it, always as
                // UTF-8 JSON.
                if (requestMethod == HttpMethod.Post || requestMethod == HttpMethod.Put)
                {
                    // JSON mode escapes each substituted value, so a value containing quotes
                    // cannot break the JSON text of the template.
                    var body = ReplaceVariables(api.RequestBody, variables, json: true);
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }
            }

            return request;
        }

        // 辅助方法：添加请求头
        private void AddHeaders(
            HttpRequestMessage request,
            Dictionary<string, string> headers,
            Dictionary<string, object> variables)
        {
            // A null header map adds nothing.
            if (headers == null) return;

            foreach (var header in headers)
            {
                var value = ReplaceVariables(header.Value, variables);
                // Removing first lets API headers replace base headers of the same name instead of
                // adding a second value.
                request.Headers.Remove(header.Key);
                // Adding without validation lets header values such as tokens through as written.
                request.Headers.TryAddWithoutValidation(header.Key, value);
            }
        }

        // 辅助方法：添加Cookies
        private void AddCookies(
            HttpRequestMessage request,
            Dictionary<string, string> cookies,
            Dictionary<string, object> variables)
        {
            // An empty cookie set adds no Cookie header.
            if (cookies == null || !cookies.Any()) return;

            var cookieStrings = cookies.Select(c =>
                $"{c.Key}={ReplaceVariables(c.Value, variables)}");

            // Each call adds a Cookie value, so base and API cookies can end up as two values
            // under one Cookie header name.
            request.Headers.Add("Cookie", string.Join("; ", cookieStrings));
        }

        // 变量替换方法
        private string ReplaceVariables(string input, Dictionary<string, object> variables, bool json = false)
        {
            // Placeholders match only word characters in braces, such as {token}. Unknown names
            // are left as written, so "{missing}" is sent literally.
            return Regex.Replace(input, @"\{(\w+)\}", match =>
            {
                var key = match.Groups[1].Value;
                return variables.TryGetValue(key, out var value)
                    ? json ? JsonConvert.ToString(value?.ToString() ?? string.Empty)[1..^1] : value?.ToString() ?? string.Empty
                    : match.Value;
            });
        }
        // 填充请求日志信息方法
        private async Task PopulateRequestLogInfoAsync(
            HttpRequestMessage request,
            ExternalApiCallLog log)
        {
            log.RequestUrl = request.RequestUri?.ToString();
            // Only request headers are logged here; content headers such as Content-Type are not
            // included. Several values of one header are joined with ";".
            log.RequestHeaders = SerializeDictionary(
                request.Headers.ToDictionary(
                    h => h.Key,
                    h => string.Join(";", h.Value)));

            if (request.Content != null)
            {
                log.RequestBody = await request.Content.ReadAsStringAsync();
            }
        }

        // 发送请求并重试方法
        private async Task<HttpResponseMessage> SendRequestWithRetryAsync(
            HttpRequestMessage request,
            int maxRetries,
            int retryIntervalMs,
            ExternalApiCallLog log)
        {
            // The retry count is the number of extra attempts: maxRetries 2 allows up to 3 sends,
            // with retryIntervalMs between them.
            var client = _httpClientFactory.CreateClient();
            HttpResponseMessage response = null;
            int attempt = 0;

            while (attempt <= maxRetries)
            {
                attempt++;
                // Records how many retries have been made so far, so the first send stores 0.
                log.RetryCount = attempt - 1; // 记录重试次数

                try
                {
                    // Later attempts send a clone because HttpClient refuses to send the same
                    // message twice.
                    var attemptRequest = attempt == 1 ? request : await CloneRequestAsync(request);
                    // The previous 5xx response is disposed before it is replaced.
                    response?.Dispose();
                    response = await client.SendAsync(attemptRequest);

                    // 如果请求成功或不需要重试的错误，跳出循环
                    if (response.IsSuccessStatusCode ||
                        response.StatusCode < HttpStatusCode.InternalServerError) // 5xx错误需要重试
                    {
                        return response;
                    }
                }
                catch (HttpRequestException ex)
                {
                    // A transport failure on the last allowed attempt is wrapped and thrown;
                    // earlier ones just wait and retry.
                    if (attempt > maxRetries)
                    {
                        throw new Exception($"Request failed after {maxRetries} retries", ex);
                    }
                }

                // 等待重试间隔
                if (attempt <= maxRetries)
                {
                    // No delay is added after the last attempt.
                    await Task.Delay(retryIntervalMs);
                }
            }

            // When every attempt returns 5xx, the last 5xx response is returned rather than
            // thrown.
            return response;
        }

        // 复制请求消息方法（同一请求消息不能重复发送）
        private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage request)
        {
            // Copies the method, URI and request headers.
            var clone = new HttpRequestMessage(request.Method, request.RequestUri);

            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (request.Content != null)
            {
                var body = await request.Content.ReadAsStringAsync();
                // The body is copied as UTF-8 JSON text, matching how BuildRequestMessage creates
                // bodies.
                clone.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }

            return clone;
        }

        // 填充响应日志信息方法
        private async Task PopulateResponseLogInfoAsync(
            HttpResponseMessage response,
            ExternalApiCallLog log)
        {
            log.StatusCode = (int)response.StatusCode;
            // Only response headers are logged here; content headers are not included.
            log.ResponseHeaders = SerializeDictionary(
                response.Headers.ToDictionary(
                    h => h.Key,
                    h => string.Join(";", h.Value)));
            log.ResponseBody = await response.Content.ReadAsStringAsync();
        }

        // 检查API成功方法
        private bool CheckApiSuccess(ExternalApi api, string responseBody)
        {
            // A null or empty rule set means no check.
            if (api.SuccessCheck == null || api.SuccessCheck.Count == 0)
            {
                return true; // 没有成功检查规则，默认成功
            }

            try
            {
                // Parsing as JObject means a body that is not a JSON object, such as an array or
                // plain text, fails every non-empty rule set through the catch below.
                var json = JObject.Parse(responseBody);

                // Every rule must hold: the first failing rule returns false. A rule {"$.code": 0}
                // with body {"code":0} takes the Integer branch and passes.
                foreach (var check in api.SuccessCheck)
                {
                    var jsonPath = check.Key;
                    var expectedValue = check.Value;

                    // 解析JSONPath表达式
                    var token = json.SelectToken(jsonPath);
                    if (token == null)
                    {
                        return false; // 路径不存在
                    }

                    // 根据期望值类型进行比较
                    switch (token.Type)
                    {
                        case JTokenType.Boolean:
                            // A conversion error, for example expecting "yes" for a boolean,
                            // throws and is caught as failure.
                            if ((bool)token != Convert.ToBoolean(expectedValue))
                                return false;
                            break;
                        case JTokenType.Integer:
                            if ((long)token != Convert.ToInt64(expectedValue))
                                return false;
                            break;
                        case JTokenType.String:
                            if ((string)token != Convert.ToString(expectedValue))
                                return false;
                            break;
                        case JTokenType.Null:
                            if (expectedValue != null)
                                return false;
                            break;
                        default:
                            // Floats, objects and arrays are compared by their string form, so 1.0
                            // in JSON and an expected 1 do not match.
                            if (token.ToString() != expectedValue?.ToString())
                                return false;
                            break;
                    }
                }

                return true;
            }
            catch
            {
                // Any exception, whether parse, JSONPath or conversion, counts as failure instead
                // of being thrown.
                return false;
            }
        }

        // 从响应中提取变量方法
        private Dictionary<string, object> ExtractVariablesFromResponse(
            ExternalApi api,
            string responseBody)
        {
            var extractedVars = new Dictionary<string, object>();

            // With no extraction rules, an empty dictionary is returned and the body is not
            // parsed.
            if (api.ResponseExtractions == null)
            {
                return extractedVars;
            }

            try
            {
                var json = JObject.Parse(responseBody);

                foreach (var extraction in api.ResponseExtractions)
                {
                    var variableName = extraction.Key;
                    var jsonPath = extraction.Value;

                    // 解析JSONPath表达式
                    var token = json.SelectToken(jsonPath);
                    // A path that finds nothing adds no key, so a missing field leaves no entry
                    // rather than a null one.
                    if (token != null)
                    {
                        // 根据类型转换值
                        switch (token.Type)
                        {
                            case JTokenType.String:
                                extractedVars[variableName] = (string)token;
                                break;
                            case JTokenType.Integer:
                                // Integers become long and floats become double, keeping numeric
                                // types for mapping.
                                extractedVars[variableName] = (long)token;
                                break;
                            case JTokenType.Float:
                                extractedVars[variableName] = (double)token;
                                break;
                            case JTokenType.Boolean:
                                extractedVars[variableName] = (bool)token;
                                break;
                            case JTokenType.Null:
                                extractedVars[variableName] = null;
                                break;
                            default:
                                // Objects and arrays are stored as their JSON text.
                                extractedVars[variableName] = token.ToString();
                                break;
                        }
                    }
                }
            }
            catch
            {
            }

            // Errors during extraction are swallowed, so the result holds only the keys extracted
            // before the error, possibly none.
            return extractedVars;
        }

        // 处理数据映射方法
        private async Task<DataMappingResult> ProcessDataMappingAsync(
            ExternalApi api,
            string responseBody,
            Dictionary<string, object> contextVariables)
        {
            // Mapped rows commit in their own unit of work, independent of the surrounding one.
            using var uow = _unitOfWorkManager.Begin(requiresNew: true);

            var mappingResult = new DataMappingResult();

            var tableDataMap = await _dataMapper.MapToDynamicDataAsync(
                    api,
                    responseBody,
                    contextVariables);

            foreach (var tableData in tableDataMap)
            {
                // The dictionary key is the table identifier for BatchInsertAsync, and its string
                // form is what gets reported.
                await _repository.BatchInsertAsync(tableData.Key, tableData.Value);
                mappingResult.TotalRecords += tableData.Value.Count;
                mappingResult.MappedTables.Add(tableData.Key.ToString());
            }

            // Table names are de-duplicated, while TotalRecords sums every inserted row.
            mappingResult.MappedTables = mappingResult.MappedTables.Distinct().ToList();

            await uow.CompleteAsync();

            return mappingResult;
        }

        // 处理API异常方法
        private async Task<ExternalApiCallResult> HandleApiExceptionAsync(
        Exception ex,
        ExternalApiCallLog log,
        DateTime startTime)
        {
            log.IsSuccess = false;
            // The log keeps the full exception text, while the returned result exposes only the
            // message.
            log.ErrorMessage = ex.ToString();
            log.Duration = DateTime.UtcNow - startTime;

            // The log is inserted even on failure, so every call that got past loading has a log
            // row.
            await _callLogRepo.InsertAsync(log);

            return new ExternalApiCallResult
            {
                IsSuccess = false,
                ErrorMessage = ex.Message,
                LogId = log.Id
            };
        }

        // 获取HTTP方法方法
        private HttpMethod GetHttpMethod(RequestType requestType)
        {
            // Only GET, POST, PUT and DELETE are supported.
            return requestType switch
            {
                RequestType.GET => HttpMethod.Get,
                RequestType.POST => HttpMethod.Post,
                RequestType.PUT => HttpMethod.Put,
                RequestType.DELETE => HttpMethod.Delete,
                _ => throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null)
            };
        }
        // 序列化字典方法
        private string SerializeDictionary(Dictionary<string, string> dict)
        {
            // Produces the JSON object text stored in the log's header fields.
            return JsonConvert.SerializeObject(dict);
        }
    }
}
