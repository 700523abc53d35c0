/*
 * Turns view, data-control and data-table definitions plus the caller's authorization into query
 * and command objects (DataQuery, DataInsert, DataUpdate, DataDelete), but runs none of them.
 * Reads go through BuildViewDataQuery for a whole view, BuildOpenWindowsDataQuery for a pop-up
 * picker's rows and BuildDropDownDataQuery for a drop-down's titles. All three end in
 * AddDeletedAndSorting, which adds the IsDeleted filter and the ORDER BY. Insert and update take
 * already loaded definitions from the caller, copy only fields the user may edit, and then stamp
 * system columns from the current user and local time. Update, soft delete and hard delete each
 * target one row by its Id and throw when the data carries none.
 */
using System.Collections.Generic;
using System.Linq;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Users;

namespace MideMex.MidaLia.AuthBusinessDatas;

/// <summary>
/// A domain service whose repositories are read-only, so its methods only load definitions and
/// assemble command objects.
/// </summary>
public class AuthBusinessDataManager : DomainService
{
    private readonly IReadOnlyRepository<BusinessDefinitions.PageDefinitions.Pages.ViewControl, Guid>
        _viewControlRepository;

    private readonly IReadOnlyRepository<BusinessDefinitions.PageDefinitions.Pages.DataControl, Guid>
        _dataControlRepository;
    
    private readonly IReadOnlyRepository<BusinessDefinitions.DataSources.DataTable.DataTableDefinition, Guid>
        _dataTableDefinitionRepository;
    
    private readonly IReadOnlyRepository<BusinessDefinitions.DataSources.DataTable.DataTableField, Guid> 
        _dataTableFieldRepository;

    /// <summary>
    /// Supplies the user id written into CreatorId, LastModifierId and DeleterId.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    
    /// <summary>
    /// Provides the base view query that BuildViewDataQuery extends with columns, filters and
    /// sorting.
    /// </summary>
    private readonly DynamicDataTool _dynamicDataTool;

    public AuthBusinessDataManager(IReadOnlyRepository<BusinessDefinitions.Authorizations.AuthorizationDefinition, Guid> authorizationDefinitionRepository, IReadOnlyRepository<BusinessDefinitions.PageDefinitions.Pages.PageDefinition, Guid> pageDefinitionRepository, IReadOnlyRepository<BusinessDefinitions.PageDefinitions.Pages.ViewControl, Guid> viewControlRepository, IReadOnlyRepository<BusinessDefinitions.PageDefinitions.Pages.DataControl, Guid> dataControlRepository, IReadOnlyRepository<BusinessDefinitions.DataSources.DataTable.DataTableDefinition, Guid> dataTableDefinitionRepository, IReadOnlyRepository<BusinessDefinitions.DataSources.DataTable.DataTableField, Guid> dataTableFieldRepository, ICurrentUser currentUser, DynamicDataTool dynamicDataTool)
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _dataTableFieldRepository = dataTableFieldRepository;
        _currentUser = currentUser;
        _dynamicDataTool = dynamicDataTool;
    }
    
    /// <summary>
    /// 构建视图的查询数据
    /// </summary>
    /// <param name="viewId"></param>
    /// <param name="filterConditions"></param>
    /// <param name="sortingItems"></param>
    /// <param name="skipCount"></param>
    /// <param name="maxResultCount"></param>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<DataQuery> BuildViewDataQuery(Guid viewId, List<FilterCondition> filterConditions,
        List<SortingItem> sortingItems, int skipCount, int maxResultCount,AuthorizationDefinition auth)
    {
        // Loads the view with its details (the true argument); GetAsync throws when the id is
        // unknown, so a bad viewId stops here.
        var viewControl = await _viewControlRepository.GetAsync(viewId, true);

        // All controls of the view, including the child controls of related-object controls; the
        // list is held in memory and filtered several times below.
        var dataControls = (await _dataControlRepository.GetListAsync(a => a.ViewControlId == viewControl.Id))
            .ToList();

        //获取到数据源
        var dataTableDefinition = 
            await _dataTableDefinitionRepository.GetAsync(viewControl.DataTableDefinitionId, true);

        //需要将视图的所有字段和主表字段进行关联
        DataQuery dataQuery = await _dynamicDataTool.BindViewQuery(viewControl.Id);
        // Paging values are copied as given; no range check happens here.
        dataQuery.SkipCount = skipCount;
        dataQuery.MaxResultCount = maxResultCount;

        //选择视图中有读取权限的字段
        foreach (var dataControl in dataControls.Where(a => a.ParentDataControlId.GetValueOrDefault() == Guid.Empty))
        {
            // Only top-level controls reach this check, where both a null ParentDataControlId and
            // Guid.Empty count as no parent. A control the user cannot read is left out of SELECT
            // entirely.
            if (auth.IsDataControlReadAuth(dataControl.Id, dataControl.ViewControlId))
            {
                // Controls whose DataFieldId matches no field of the main table are skipped
                // without error.
                BusinessDefinitions.DataSources.DataTable.DataTableField? dataTableField =
                    dataTableDefinition.DataTableFields.FirstOrDefault(a => a.Id == dataControl.DataFieldId);

                if (dataTableField != null)
                {
                    // The column is read under the view's Code as table alias and exposed under
                    // the control's Code, so field 'cust_name' on control 'CustomerName' in view
                    // 'Orders' becomes Orders.cust_name AS CustomerName.
                    dataQuery.SelectItems.Add(new SelectItem()
                    {
                        Expression = new ColumnExpression()
                        {
                            TableAlias = viewControl.Code,
                            ColumnName = dataTableField.Code
                        },
                        TableFieldType = dataTableField.TableFieldType,
                        Alias = dataControl.Code
                    });
                }
            }
        }

        //选择主表的系统字段，无法编辑和看到，但是要主键
        foreach (var dataTableField in dataTableDefinition.DataTableFields.Where(a => a.IsSystemField))
        {
            //先判断是否重复，如果不重复，添加一个主键字段
            if (dataQuery.SelectItems.All(a => a.Alias != dataTableField.Code))
            {
                // System fields are selected whether or not the user may read them. The check
                // compares aliases, so if a visible control's Code already equals the field Code,
                // that column is not added a second time.
                dataQuery.SelectItems.Add(new SelectItem()
                {
                    Expression = new ColumnExpression()
                    {
                        TableAlias = viewControl.Code,
                        ColumnName = dataTableField.Code
                    },
                    TableFieldType = dataTableField.TableFieldType,
                    Alias = dataTableField.Code
                });
            }
        }


        // Joins start from RelatedObject controls whose ParentDataControlId is null, a stricter
        // top-level test than the one used for plain fields. Distinct plus the OrderBy below give
        // each join a stable, id-ordered place in SELECT.
        IEnumerable<Guid> joinControlIds = dataControls.Where(a => a is { ControlType: ControlType.RelatedObject } && !a.ParentDataControlId.HasValue).Select(a=>a.Id).Distinct();
        
        //添加关联外键具体显示的字段
        foreach (var joinControlId in joinControlIds.OrderBy(a=>a))
        {
            //选择下拉列表框的标题字段
            DataControl? joinControl =
                dataControls.FirstOrDefault(a => a.Id == joinControlId);
            
            if (joinControl!=null)
            {
                // If the related-object control itself is not readable, none of its child fields
                // are selected, even readable ones. The foreign-key lookup below uses First, so a
                // control whose DataFieldId is not in the main table throws
                // InvalidOperationException.
                if (auth.IsDataControlReadAuth(joinControl.Id,joinControl.ViewControlId))
                {
                    //如果存在外键但是不可读权限，那么不进行关联显示
                    var dataTableField =
                        dataTableDefinition.DataTableFields.First(a => a.Id == joinControl.DataFieldId);

                    // FindAsync returns null instead of throwing, so a related-object control
                    // whose data source is not found contributes no joined columns.
                    DataTableDefinition? joinDataTableDefinition =
                        await _dataTableDefinitionRepository.FindAsync(joinControl.DataSourceId.GetValueOrDefault(), true);

                    if (joinDataTableDefinition != null)
                    {
                        // Joined columns use the alias '<control code>_<joined table code>', e.g.
                        // control 'Customer' over table 'crm_customer' gives
                        // 'Customer_crm_customer'; the same table reached through two controls
                        // therefore gets two distinct aliases.
                        var aliasName = $"{joinControl.Code}_{joinDataTableDefinition.Code}";
                        // Children are the controls whose ParentDataControlId equals this
                        // related-object control's Id; their DataFieldId points into the joined
                        // table, not the main table.
                        var joinDataControls = dataControls.Where(a =>
                            a.ParentDataControlId==joinControlId);
                        foreach (var dataControl in joinDataControls)
                        {
                            // Each child needs its own read right in addition to its parent's.
                            if (auth.IsDataControlReadAuth(dataControl.Id,dataControl.ViewControlId))
                            {
                                // A child whose DataFieldId is not a field of the joined table is
                                // skipped.
                                var joinDataTableField =
                                    joinDataTableDefinition.DataTableFields.FirstOrDefault(a =>
                                        a.Id == dataControl.DataFieldId);
                                if (joinDataTableField != null)
                                {
                                    // Exposed under the child control's Code, so joined values
                                    // come back keyed the same way as main-table fields.
                                    dataQuery.SelectItems.Add(new SelectItem()
                                    {
                                        Expression = new ColumnExpression()
                                        {
                                            TableAlias = aliasName,
                                            ColumnName = joinDataTableField.Code
                                        },
                                        TableFieldType = joinDataTableField.TableFieldType,
                                        Alias = dataControl.Code
                                    });
                                }
                            }
                        }
                    }
                }
            }
            
        }
        
        //构建表达式树
        //添加过滤表达式
        if (filterConditions.Any())
        {
            // All conditions are converted together into one expression tree and added as a single
            // WHERE entry; with no conditions nothing is added.
            dataQuery.WhereConditions.Add(FilterConditionConverter.ConvertToExpressionTree(filterConditions));
        }

        // Runs after every SELECT item is in place, because sort codes are resolved against the
        // select aliases first.
        AddDeletedAndSorting(dataQuery, dataTableDefinition, viewControl.Code, sortingItems);
        return dataQuery;
    }

    /// <summary>
    /// 添加逻辑删除的过滤和排序表达式
    /// </summary>
    private void AddDeletedAndSorting(DataQuery dataQuery, DataTableDefinition dataTableDefinition, string tableAlias, List<SortingItem> sortingItems)
    {
        //必须添加逻辑删除的非空标记
        if (dataTableDefinition.DataTableFields.Any(a =>
                a is { IsSystemField: true, Code: "IsDeleted" }))
        {
            // The soft-delete filter is added only when the table has a system field coded
            // IsDeleted; tables without it return every row.
            dataQuery.WhereConditions.Add(new BinaryExpression()
            {
                Left = new ColumnExpression()
                {
                    TableAlias = tableAlias,
                    ColumnName = "IsDeleted"
                },
                Right = new ValueExpression(false, TableFieldType.Bool),
                Operator = JudgmentMethod.Equal
            });
        }

        // An empty sort list falls back to Id descending. The reassignment is local to this method
        // and leaves the caller's list unchanged.
        if (!sortingItems.Any())
        {
            sortingItems = [new SortingItem()
            {
                // This default sorts only if Id is a select alias or a field code of the table;
                // otherwise no ORDER BY is produced.
                Code = "Id",
                SortType = SortType.DESC,
                SortNo = 1
            }];
        }

        //添加排序表达式
        foreach (var sorting in sortingItems.OrderBy(s => s.SortNo))
        {
            // Codes are matched against select aliases first, so a joined child control's Code
            // sorts on the joined table's column.
            if (dataQuery.SelectItems.Any(a=>a.Alias==sorting.Code))
            {
                //如果存在，那么在这个地方替换
                if (dataQuery.SelectItems.Any(a => a.Alias == sorting.Code))
                {
                    // FirstOrDefault cannot return null here because the Any check passed; the
                    // ORDER BY gets Clone() of the select item's expression instead of that same
                    // Expression reference.
                    var itemSorting = dataQuery.SelectItems.FirstOrDefault(a => a.Alias == sorting.Code)!;
                    dataQuery.OrderByItems.Add(new OrderByItem()
                    {
                        Expression = itemSorting.Expression.Clone(),
                        Direction = sorting.SortType
                    });
                }
            }
            else
            {
                // Codes not in SELECT are looked up among the table's field codes, so unselected
                // columns can still be sorted on; a code matching neither is dropped without
                // error.
                var sortField = dataTableDefinition.DataTableFields.FirstOrDefault(a => a.Code == sorting.Code);
                if (sortField != null)
                {
                    // Such fallback sorts use the base alias passed in: the view code, or the
                    // source table code for pickers and drop-downs.
                    dataQuery.OrderByItems.Add(new OrderByItem()
                    {
                        Expression = new ColumnExpression()
                        {
                            TableAlias = tableAlias,
                            ColumnName = sortField.Code
                        },
                        Direction = sorting.SortType
                    });
                }
            }
        }
    }
    
    /// <summary>
    /// Unlike the query builders, this touches no repository and works only on the definitions and
    /// controls the caller passes in.
    /// </summary>
    public async Task<DataInsert> BuildDataInsert(DynamicData dynamicData,ViewControl viewControl,DataTableDefinition dataTableDefinition,List<DataControl> dataControls,AuthorizationDefinition auth)
    {
        var dataInsert = new DataInsert()
        {
            FromSource = new TableSource()
            {
                Name = dataTableDefinition.Code,
                Alias = viewControl.Code
            }
        };

        // Child controls of related objects are skipped, so only main-table columns are written;
        // the foreign key comes from the related-object control's own field.
        foreach (var dataControl in dataControls.Where(a=>a.ParentDataControlId==null))
        {
            //有编辑权限才可以插入
            if (auth.IsDataControlEditAuth(dataControl.Id))
            {
                // The request key is the control Code, but the column written is the table field
                // Code, e.g. key 'CustomerName' writes column 'cust_name'.
                var dataTableField = dataTableDefinition.DataTableFields.FirstOrDefault(a=>a.Id==dataControl.DataFieldId);

                //排除默认的字段，因为默认的字段为系统段
                if (dataTableField!=null && !dataTableField.IsSystemField && dynamicData.ContainsKey(dataControl.Code))
                {
                    // A value is written only when the control is editable, its field is not a
                    // system field, and the submitted data contains the key; omitted keys are left
                    // out of the INSERT.
                    dataInsert.Values.Add(new ColumnValuePair()
                    {
                        ColumnName = dataTableField.Code,
                        Value = new ValueExpression(dynamicData.GetObjectValue(dataControl.Code,dataTableField.TableFieldType),dataTableField.TableFieldType)
                    });
                }
            }
            
        }

        //设置系统字段(系统字段除了id，都不允许编辑)
        SetSystemFieldsForInsert(dataInsert, dataTableDefinition, dynamicData);

        // System values are appended after the user values; user values never include system
        // fields, so no system column is set from submitted data.
        return dataInsert;
    }

    
    /// <summary>
    /// 编写修改业务
    /// </summary>
    /// <param name="dynamicData"></param>
    /// <param name="viewControl"></param>
    /// <param name="dataTableDefinition"></param>
    /// <param name="dataControls"></param>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<DataUpdate> BuildDataUpdate(DynamicData dynamicData,ViewControl viewControl,DataTableDefinition dataTableDefinition,List<DataControl> dataControls,AuthorizationDefinition auth)
    {
        var dataUpdate = new DataUpdate()
        {
            FromSource = new TableSource()
            {
                Name = dataTableDefinition.Code,
                Alias = viewControl.Code
            }
        };

        // Same selection as insert: top-level controls the user may edit whose field is not a
        // system field.
        foreach (var dataControl in dataControls.Where(a=>a.ParentDataControlId==null))
        {
            //有编辑权限才可以插入
            if (auth.IsDataControlEditAuth(dataControl.Id))
            {
                var dataTableField = dataTableDefinition.DataTableFields.FirstOrDefault(a=>a.Id==dataControl.DataFieldId);

                //排除默认的字段，因为默认的字段为系统段
                if (dataTableField!=null && !dataTableField.IsSystemField)
                {
                    // Unlike insert there is no ContainsKey check, so every editable field is
                    // written with whatever GetObjectValue yields for its code, even when the
                    // client did not send it.
                    dataUpdate.SetValues.Add(new ColumnValuePair()
                    {
                        ColumnName = dataTableField.Code,
                        Value = new ValueExpression(dynamicData.GetObjectValue(dataControl.Code,dataTableField.TableFieldType),dataTableField.TableFieldType)
                    });
                }
            }
        }

        //设置主键查询条件
        var id = dynamicData.GetId();
        // The row is identified only by Id under the view alias; without an Id the update is
        // refused before any system stamps are added.
        if (id != null)
        {
            dataUpdate.WhereConditions.Add(new BinaryExpression()
            {
                Left = new ColumnExpression()
                {
                    TableAlias = viewControl.Code,
                    ColumnName = "Id"
                },
                Right = new ValueExpression(id.Value, TableFieldType.Guid),
                Operator = JudgmentMethod.Equal
            });
        }
        else
        {
            throw new ArgumentException("缺少主键Id");
        }
        //添加系统其他的修改信息比如修改时间等
        SetSystemFieldsForUpdate(dataUpdate, dataTableDefinition);

        return dataUpdate;
    }

    /// <summary>
    /// 编写软删除业务
    /// </summary>
    /// <param name="dynamicData"></param>
    /// <param name="viewControl"></param>
    /// <param name="dataTableDefinition"></param>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<DataUpdate> BuildDataSoftDelete(DynamicData dynamicData,ViewControl viewControl,
        DataTableDefinition dataTableDefinition,
        AuthorizationDefinition auth)
    {
        //需要有编辑权限
        var viewAuth = auth.IsViewControlEditAuth(viewControl.Id);

        // Soft delete needs edit rights on the whole view; no field-level check is made.
        if (viewAuth == false)
        {
            throw new UnauthorizedAccessException($"用户没有删除权限");
        }

        // A soft delete is an UPDATE that copies no user data, only the Id condition and the
        // deletion stamps.
        var dataUpdate = new DataUpdate()
        {
            FromSource = new TableSource()
            {
                Name = dataTableDefinition.Code,
                Alias = viewControl.Code
            }
        };
        
        //设置主键查询条件
        var id = dynamicData.GetId();
        if (id != null)
        {
            dataUpdate.WhereConditions.Add(new BinaryExpression()
            {
                Left = new ColumnExpression()
                {
                    TableAlias = viewControl.Code,
                    ColumnName = "Id"
                },
                Right = new ValueExpression(id.Value, TableFieldType.Guid),
                Operator = JudgmentMethod.Equal
            });
        }
        else
        {
            throw new ArgumentException("缺少主键Id");
        }
        //添加系统其他的修改信息比如修改时间等
        SetSystemFieldsForSoftDelete(dataUpdate, dataTableDefinition);

        return dataUpdate;
    }
    
    
    /// <summary>
    /// 编写真删除业务
    /// </summary>
    /// <param name="dynamicData"></param>
    /// <param name="viewControl"></param>
    /// <param name="dataTableDefinition"></param>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<DataDelete> BuildDataDelete(DynamicData dynamicData,ViewControl viewControl,DataTableDefinition dataTableDefinition,
        AuthorizationDefinition auth)
    {
        //需要有编辑权限
        var viewAuth = auth.IsViewControlEditAuth(viewControl.Id);
        // Hard delete uses the same view-level edit check as soft delete.
        if (viewAuth == false)
        {
            throw new UnauthorizedAccessException($"用户没有删除权限");
        }
        // Produces a real DELETE by Id with no system columns, even on tables that have IsDeleted.
        var dataDelete = new DataDelete()
        {
            FromSource = new TableSource()
            {
                Name = dataTableDefinition.Code,
                Alias = viewControl.Code
            }
        };

        //设置主键查询条件
        var id = dynamicData.GetId();
        if (id != null)
        {
            dataDelete.WhereConditions.Add(new BinaryExpression()
            {
                Left = new ColumnExpression()
                {
                    TableAlias = viewControl.Code,
                    ColumnName = "Id"
                },
                Right = new ValueExpression(id.Value, TableFieldType.Guid),
                Operator = JudgmentMethod.Equal
            });
        }
        else
        {
            throw new ArgumentException("缺少主键Id");
        }

        return dataDelete;
    }


    /// <summary>
    /// 编写开窗获取数据的信息
    /// </summary>
    /// <param name="dataControlId"></param>
    /// <param name="filterConditions"></param>
    /// <param name="skipCount"></param>
    /// <param name="maxResultCount"></param>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<DataQuery> BuildOpenWindowsDataQuery(Guid dataControlId, List<FilterCondition> filterConditions, List<SortingItem> sortingItems, int skipCount, int maxResultCount,AuthorizationDefinition auth)
    {
        //获取需要读取的开窗字段,必须是开窗类型的
        var dataControl = await _dataControlRepository.GetAsync(dataControlId,true);
        // Access to a picker is decided by read rights on the control that opens it, not on the
        // fields of the picked table.
        if (!auth.IsDataControlReadAuth(dataControl.Id,dataControl.ViewControlId))
        {
            throw new UnauthorizedAccessException("用户没有权限访问此开窗数据");
        }
        // The source table is loaded with details so its fields are available below. FieldMaps
        // maps '<table title>.<field title>' to 'table code.field code', e.g. '<Customer>.<Name>'
        // to 'crm_customer.name'; ToDictionary throws ArgumentException if two fields share a
        // Title.
        var openTable =
            await _dataTableDefinitionRepository.GetAsync(dataControl.DataSourceId.GetValueOrDefault(), true);

        //需要将视图的所有字段和主表字段进行关联
        DataQuery dataQuery = new DataQuery()
        {
            FromSource = new TableSource()
            {
                Name = openTable.Code,
                Alias = openTable.Code,
                //字段显式规则
                FieldMaps = openTable.DataTableFields.ToDictionary(a => $"<{openTable.Title}>.<{a.Title}>", a => openTable.Code + "." + a.Code)
            }

        };


        // Selected columns are the control's display fields, each read from the source table and
        // aliased by its own field Code.
        dataQuery.SelectItems = dataControl.GetDisplayFields().Select(a =>
            {
                return new SelectItem()
                {
                    Expression = new ColumnExpression()
                    {
                        TableAlias = openTable.Code,
                        ColumnName = a.Code
                    },
                    TableFieldType = a.TableFieldType,
                    Alias = a.Code
                    
                };
            })
            .ToList();
        dataQuery.SkipCount = skipCount;
        dataQuery.MaxResultCount = maxResultCount;

        //创建空集合，如果存在过滤表达式才进行处理
        //添加过滤表达式
        dataQuery.WhereConditions = !filterConditions.Any()? new List<ExpressionDataBase>(): [FilterConditionConverter.ConvertToExpressionTree(filterConditions)];

        // Duplicate rows are kept, unlike in the drop-down query, so every source row appears in
        // the picker.
        dataQuery.Distinct = false;
        
        // The source table's own code serves as alias for sorting and the IsDeleted filter,
        // because this query has no view alias.
        AddDeletedAndSorting(dataQuery, openTable, openTable.Code, sortingItems);
        return dataQuery;
    }

    /// <summary>
    /// 获取下拉数据源查询
    /// </summary>
    /// <param name="dataControlId"></param>
    /// <param name="filterConditions"></param>
    /// <param name="sortingItems"></param>
    /// <param name="skipCount"></param>
    /// <param name="maxResultCount"></param>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<DataQuery> BuildDropDownDataQuery(Guid dataControlId, List<FilterCondition> filterConditions, List<SortingItem> sortingItems, int skipCount, int maxResultCount,AuthorizationDefinition auth)
    {
        //获取需要读取的开窗字段,必须是开窗类型的
        var dataControl = await _dataControlRepository.GetAsync(dataControlId,true);

        // As with the picker, access depends only on read rights on the requesting control.
        if (!auth.IsDataControlReadAuth(dataControl.Id,dataControl.ViewControlId))
        {
            throw new UnauthorizedAccessException("用户没有权限访问此下拉数据");
        }

        // Same data-source lookup as the picker; GetAsync throws when the table is not found.
        var openTable =
            await _dataTableDefinitionRepository.GetAsync(dataControl.DataSourceId.GetValueOrDefault(), true);

        //需要获取下拉数据表的数据
        DataQuery dataQuery = new DataQuery()
        {
            SelectItems = new List<SelectItem>()
            {
                new SelectItem()
                {
                    // Selects one column: the control's TitleField on the source table, or Id when
                    // TitleField is null. It is typed with the control's TableFieldType and
                    // aliased by the control's Code, e.g. TitleField 'name' on control 'Customer'
                    // selects crm_customer.name AS Customer.
                    Expression = new ColumnExpression()
                    {
                        TableAlias = openTable.Code,
                        ColumnName = dataControl.TitleField??"Id"
                    },
                    TableFieldType = dataControl.TableFieldType,
                    Alias = dataControl.Code
                }
            },
            FromSource = new TableSource()
            {
                Name = openTable.Code,
                Alias = openTable.Code,
                FieldMaps = openTable.DataTableFields.ToDictionary(a =>$"<{openTable.Title}>.<{a.Title}>", a =>openTable.Code+"."+a.Code)
            }
        };
        
        // Filters replace the WHERE list; with none it starts empty, and AddDeletedAndSorting may
        // still add the IsDeleted check.
        dataQuery.WhereConditions = !filterConditions.Any()? new List<ExpressionDataBase>(): [FilterConditionConverter.ConvertToExpressionTree(filterConditions)];
        dataQuery.SkipCount = skipCount;
        dataQuery.MaxResultCount = maxResultCount;
        // Distinct collapses repeated titles into one option each.
        dataQuery.Distinct = true;
        // The default Id sort applies only if Id is a field of the source table, since the only
        // select alias is the control's Code.
        AddDeletedAndSorting(dataQuery, openTable, openTable.Code, sortingItems);

        return dataQuery;

    }

    /// <summary>
    /// 为插入业务设置系统字段
    /// </summary>
    /// <param name="insert"></param>
    /// <param name="dataTableDefinition"></param>
    /// <param name="dynamicData"></param>
    private void SetSystemFieldsForInsert(DataInsert insert, DataTableDefinition dataTableDefinition, DynamicData dynamicData)
    {
        // DateTime.Now gives local server time, not UTC.
        DateTime currentTime = DateTime.Now;
        // GetId is evaluated before any field lookup, so a current user id is needed even for
        // tables without a CreatorId column.
        Guid currentUserId = _currentUser.GetId();

        // Each lookup here requires IsSystemField and an exact Code, so a non-system column named
        // CreationTime is not stamped.
        var dataTableField = dataTableDefinition.DataTableFields.FirstOrDefault(f=>f!=null&& f.IsSystemField && f.Code == "CreationTime");
        if (dataTableField != null)
        {
            // Typed with the table's own field type, unlike the update and soft-delete stamps,
            // which use fixed types.
            insert.Values.Add(new ColumnValuePair()
            {
                ColumnName = dataTableField.Code,
                Value = new ValueExpression(currentTime, dataTableField.TableFieldType),
            });
        }

        dataTableField =
            dataTableDefinition.DataTableFields.FirstOrDefault(f=>f!=null&& f.IsSystemField && f.Code == "CreatorId");
        if (dataTableField != null)
        {
            insert.Values.Add(new ColumnValuePair()
            {
                ColumnName = dataTableField.Code,
                Value = new ValueExpression(currentUserId, dataTableField.TableFieldType),
            });
        }

        // Id is added only if no earlier value targets that column; user values exclude system
        // fields, so the key is set here.
        var idField = dataTableDefinition.DataTableFields.FirstOrDefault(f=>f!=null&& f.IsSystemField && f.Code == "Id");
        // The submitted id is used when CheckId() is true, otherwise a new key is made, e.g. data
        // without an Id gets Guid.NewGuid().
        if (idField != null && insert.Values.All(a => a.ColumnName != idField.Code))
        {
            //自动插入生成主键
            insert.Values.Add(new ColumnValuePair()
            {
                ColumnName = idField.Code,
                Value = new ValueExpression(dynamicData.CheckId()?dynamicData.GetId()!.GetValueOrDefault():Guid.NewGuid(), idField.TableFieldType),
            });
        }
        dataTableField =
            dataTableDefinition.DataTableFields.FirstOrDefault(f=>f!=null&& f.IsSystemField && f.Code == "IsDeleted");
        if (dataTableField != null)
        {
            // New rows start with IsDeleted false so the filter in AddDeletedAndSorting includes
            // them.
            insert.Values.Add(new ColumnValuePair()
            {
                ColumnName = dataTableField.Code,
                Value = new ValueExpression(false, dataTableField.TableFieldType),
            });
        }

    }
    

    
    /// <summary>
    /// 设置系统字段更新
    /// </summary>
    /// <param name="update"></param>
    /// <param name="dataTableDefinition"></param>
    private void SetSystemFieldsForUpdate(DataUpdate update, DataTableDefinition dataTableDefinition)
    {
        // Also local server time.
        DateTime currentTime = DateTime.Now;

        // These checks match Code only, without IsSystemField, and write with fixed DateTime and
        // Guid types rather than the field's own type.
        if (dataTableDefinition.DataTableFields.Any(a=>a.Code=="LastModificationTime"))
        {
            update.SetValues.Add(new ColumnValuePair()
            {
                ColumnName = "LastModificationTime",
                Value = new ValueExpression(currentTime, TableFieldType.DateTime)
            });
        }

        if (dataTableDefinition.DataTableFields.Any(a=>a.Code=="LastModifierId"))
        {
            // Id!.Value throws InvalidOperationException when the current user has no id, so
            // updating a table with LastModifierId needs a signed-in user.
            update.SetValues.Add(new ColumnValuePair()
            {
                ColumnName = "LastModifierId",
                Value = new ValueExpression(_currentUser.Id!.Value, TableFieldType.Guid)
            });
        }
        
        //修改中不需要修改系统改变字段，因为系统字段都不经过修改
        
    }
    


     /// <summary>
    /// 设置软删除的系统字段
    /// </summary>
    /// <param name="update"></param>
    /// <param name="dataTableDefinition"></param>
    private void SetSystemFieldsForSoftDelete(DataUpdate update, DataTableDefinition dataTableDefinition)
    {
        // Stamps are added only for columns the table defines; a table with none of the three
        // yields an UPDATE with no SET values.
        if (dataTableDefinition.DataTableFields.Any(a=>a.Code=="DeletionTime"))
        {
            update.SetValues.Add(new ColumnValuePair()
            {
                ColumnName = "DeletionTime",
                Value = new ValueExpression(DateTime.Now, TableFieldType.DateTime)
            });
        }
        if (dataTableDefinition.DataTableFields.Any(a=>a.Code=="DeleterId"))
        {
            // Same signed-in requirement as LastModifierId: a null user id makes Value throw.
            update.SetValues.Add(new ColumnValuePair()
            {
                ColumnName = "DeleterId",
                Value = new ValueExpression(_currentUser.Id!.Value, TableFieldType.Guid)
            });
        }
        
        // Setting IsDeleted to true is what hides the row from later queries through the filter in
        // AddDeletedAndSorting.
        if (dataTableDefinition.DataTableFields.Any(a=>a.Code=="IsDeleted"))
        {
            update.SetValues.Add(new ColumnValuePair()
            {
                ColumnName = "IsDeleted",
                Value = new ValueExpression(true, TableFieldType.Bool)
            });
        }

    }
}
