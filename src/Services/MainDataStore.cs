/*
 * Keeps the app's local SQLite data (goods catalogue, barcodes, goods sets, duty sets with their
 * marks, and parameters) and exchanges JSON payloads with an S3 blob store. A lazily created
 * singleton holds one long-lived connection, and the query and save methods reach it through the
 * Db property, which runs Initialize on first use to create the tables. Downloads and uploads take
 * a session string that is either a bare GUID or a JSON SessionDto; a SessionDto's credentials are
 * copied into ApplicationSettings before the blob named by the GUID is read or written. Download
 * imports run on their own short-lived connection inside a transaction and report state, progress
 * and errors through WeakReferenceMessenger messages rather than through return values.
 */
using FluentStorage;
using FluentStorage.Blobs;
using ElvoNex.Messaging;
using ElvoNex.Models;
using ElvoNex.Services.Db;
using ElvoNex.Services.Exchange;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.Messaging;
using SQLite;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace ElvoNex.Services;

public class MainDataStore
{
    /// <summary>
    /// Set only after _db has been assigned, so a true value means the shared connection exists;
    /// Initialize returns early on it.
    /// </summary>
    private volatile bool _isInitialized;
    private SQLiteConnection? _db;
    /// <summary>
    /// Backing field for Instance, created on the first read of that property.
    /// </summary>
    private static MainDataStore? _mainDataStore;
    public static MainDataStore Instance
    {
        get
        {
            _mainDataStore ??= new MainDataStore();
            return _mainDataStore;
        }
    }
    /// <summary>
    /// Every query and save method goes through here, so the first one to run also creates the
    /// tables; after Initialize, _db is non-null, which the null-forgiving return relies on.
    /// </summary>
    SQLiteConnection Db
    {
        get
        {
            if (_db == null)
            {
                Initialize();
            }
            return _db!;
        }
    }
    /// <summary>
    /// Always assigns a fresh GUID to the set, replacing any Id it had, then writes the header and
    /// one row per good, each row with its own GUID. The work is synchronous; the Task only wraps
    /// the result.
    /// </summary>
    public async Task<bool> AddItemAsync(GoodsSet item)
    {
        item.Id = Guid.NewGuid().ToString();

        Db.Insert(new GoodsSetDb
        {
            Id = item.Id,
            Name = item.Name,
            Created = item.Created,
            Updated = item.Updated,
            Sent = item.Sent
        });

        foreach (var good in item.Goods)
        {
            Db.Insert(new GoodsSetRowDb
            {
                GoodsSetId = item.Id,
                Id = Guid.NewGuid().ToString(),
                BarCode = good.BarCode,
                Quantity = good.Quantity,
                GoodCode = good.Code
            });

            // Clears each good's Added flag once its row has been written.
            good.Added = false;
        }

        return await Task.FromResult(true);
    }

    /// <summary>
    /// Saves by full replacement: the header is upserted by Id, every stored row of the set is
    /// deleted, and the current Goods are written again. Row Ids therefore change on every save.
    /// </summary>
    public async Task<bool> UpdateGoodsSetAsync(GoodsSet item)
    {
        Db.InsertOrReplace(new GoodsSetDb
        {
            Id = item.Id,
            Name = item.Name,
            Created = item.Created,
            Updated= item.Updated,
            Sent = item.Sent
        });

        // Raw SQL, so the table name GoodsSetRow must match the name GoodsSetRowDb is mapped to;
        // the Id is passed as a bound parameter.
        Db.Execute("delete from GoodsSetRow where GoodsSetId = ?", item.Id);

        foreach (var good in item.Goods)
        {
            Db.Insert(new GoodsSetRowDb
            {
                GoodsSetId = item.Id,
                Id = Guid.NewGuid().ToString(),
                BarCode = good.BarCode,
                Quantity = good.Quantity,
                GoodCode = good.Code
            });
            
            good.Added = false;
        }

        return await Task.FromResult(true);
    }

    /// <summary>
    /// Removes the rows first and then the header by primary key.
    /// </summary>
    public async Task<bool> DeleteGoodsSetAsync(GoodsSet item)
    {
        Db.Table<GoodsSetRowDb>().Delete(d => d.GoodsSetId == item.Id);
        Db.Delete<GoodsSetDb>(item.Id);

        return await Task.FromResult(true);
    }

    /// <summary>
    /// A duty set spans three tables; the header, its good rows and its mark rows are all removed
    /// by the set's Id.
    /// </summary>
    public async Task<bool> DeleteDutySetAsync(DutySet item)
    {
        Db.Table<DutySetDb>().Delete(d => d.Id == item.Id);
        Db.Table<DutySetGoodRowDb>().Delete(d => d.DutySetId == item.Id);
        Db.Table<DutySetMarkRowDb>().Delete(d => d.DutySetId == item.Id);

        return await Task.FromResult(true);
    }

    /// <summary>
    /// Returns null when no header has the id. Otherwise it loads the rows and fills name, price
    /// and rest from the catalogue by good code. A good missing from the catalogue gets a null Name
    /// and keeps its default Price and Rest.
    /// </summary>
    public async Task<GoodsSet?> GetGoodsSetAsync(string id)
    {
        var item = Db.Table<GoodsSetDb>().Where(g => g.Id == id).Select(s =>
        {
            return new GoodsSet()
            {
                Id = s.Id,
                Name = s.Name,
                Sent = s.Sent,
                Created = s.Created,
                Updated = s.Updated
            };
        }).FirstOrDefault();

        if (item != null)
        {
            var goods = Db.Table<GoodsSetRowDb>().Where(r => r.GoodsSetId == item.Id).Select(r =>
            {
                return new Good
                {
                    Code = r.GoodCode,
                    BarCode = r.BarCode,
                    Quantity = r.Quantity
                };
            }).ToList();
            foreach (var good in goods)
            {
                var goodDb = Db.Table<GoodDb>().FirstOrDefault(g => g.Code == good.Code);
                good.Name = goodDb?.Name;
                if (goodDb != null)
                {
                    good.Price = goodDb.Price;
                    good.Rest = goodDb.Rest;
                }
            }
            // The rows are appended to Goods in one call after all lookups are done.
            item.Goods.AddRange(goods, NotifyCollectionChangedAction.Add);
        }

        return await Task.FromResult(item);
    }

    /// <summary>
    /// Sets come newest first by Updated. Each set costs one row query plus one catalogue lookup
    /// per good, so the cost grows with the total row count.
    /// </summary>
    public async Task<IEnumerable<GoodsSet>> GetItemsAsync(bool forceRefresh = false)
    {
        var result = Db.Table<GoodsSetDb>().OrderByDescending(s => s.Updated).Select(s =>
        {
            return new GoodsSet
            {
                Id = s.Id,
                Name = s.Name,
                Sent = s.Sent,
                Created = s.Created,
                Updated = s.Updated
            };
        }).ToList();

        foreach (var item in result)
        {
            var goods = Db.Table<GoodsSetRowDb>().Where(r => r.GoodsSetId == item.Id).ToList().Select(r =>
            {
                return new Good
                {
                    Code = r.GoodCode,
                    BarCode = r.BarCode,
                    Quantity = r.Quantity
                };
            }).ToList();
            foreach (var good in goods)
            {
                // Code 0 skips the lookup. Unlike GetGoodsSetAsync, a good that isn't in the
                // catalogue keeps its Name unchanged here.
                if (good.Code != 0)
                {
                    var goodDb = Db.Table<GoodDb>().FirstOrDefault(g => g.Code == good.Code);
                    if (goodDb != null)
                    {
                        good.Name = goodDb.Name;
                        good.Price = goodDb.Price;
                        good.Rest = goodDb.Rest;
                    }
                }
            }

            item.Goods.AddRange(goods, NotifyCollectionChangedAction.Add);
        }

        return await Task.FromResult(result);
    }

    /// <summary>
    /// Builds each duty set from its header, its good rows and, for each good row, the marks that
    /// match both the set Id and that row's Id.
    /// </summary>
    public async Task<IEnumerable<DutySet>> GetDutySetsAsync(bool forceRefresh = false)
    {
        var result = Db.Table<DutySetDb>().OrderByDescending(s => s.Updated).Select(s =>
        {
            return new DutySet
            {
                Id = s.Id,
                Name = s.Name,
                AllChecked = s.AllChecked,
                Updated = s.Updated,
                Created = s.Created
            };
        }).ToList();

        foreach (var item in result)
        {
            var goods = Db.Table<DutySetGoodRowDb>().Where(r => r.DutySetId == item.Id).ToList().Select(r =>
            {
                return new DutyGood
                {
                    Id = r.Id,
                    Code = r.GoodCode
                };
            }).ToList();
            foreach (var good in goods)
            {
                var marks = Db.Table<DutySetMarkRowDb>().Where(r => r.DutySetId == item.Id && r.DutySetGoodRowId == good.Id).ToList().Select(r =>
                {
                    return new DutyMark
                    {
                        Id = r.Id,
                        Mark = r.Mark,
                        Checked = r.Checked
                    };
                }).ToList();
                good.Marks.AddRange(marks, NotifyCollectionChangedAction.Add);
                // The counters come from the marks. For example, 3 marks with 2 checked give
                // Quantity 3, CheckedQuantity 2 and Checked false. A good with no marks gets
                // Checked true, because All is true on an empty list.
                good.Checked = marks.All(m => m.Checked);
                good.Quantity = marks.Count();
                good.CheckedQuantity = marks.Count(m => m.Checked);
                if (good.Code != 0)
                {
                    var goodDb = Db.Table<GoodDb>().FirstOrDefault(g => g.Code == good.Code);
                    // A missing catalogue entry gets the fixed placeholder text instead of a null
                    // name.
                    good.Name = goodDb?.Name ?? "<Не найден>";
                }
            }

            item.Goods.AddRange(goods, NotifyCollectionChangedAction.Add);
        }

        return await Task.FromResult(result);
    }

    /// <summary>
    /// Updates the header by primary key only. Marks and good rows are untouched, and no row is
    /// inserted when the Id isn't stored.
    /// </summary>
    public async Task UpdateDutySet(DutySet dutySet)
    {
        Db.Update(new DutySetDb
        {
            Id = dutySet.Id,
            Name = dutySet.Name,
            Updated = dutySet.Updated,
            Created = dutySet.Created,
            AllChecked = dutySet.AllChecked
        });
    }

    /// <summary>
    /// Copies only the Checked flag onto the stored mark; an unknown mark Id is ignored.
    /// </summary>
    public async Task UpdateDutySetMark(DutyMark mark)
    {
        var row = Db.Table<DutySetMarkRowDb>().FirstOrDefault(m => m.Id == mark.Id);
        if (row != null)
        {
            row.Checked = mark.Checked;
            Db.Update(row);
        }
    }

    public Task<bool> PullLatestAsync()
    {
        return Task.FromResult(true);
    }

    public Task<bool> SyncAsync()
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Shared download path: it resolves the session, reads the blob as UTF-8 text, parses it as
    /// ExchangeData and hands it to action. Any exception is caught, including one thrown by
    /// action; it is sent as a DownloadErrorMessage with the exception's message, and the method
    /// returns false.
    /// </summary>
    async Task<bool> DownloadData(string sessionData, Action<ExchangeData>? action)
    {
        Guid id;
        try
        {
            // A bare GUID reuses the credentials already stored in ApplicationSettings. Any other
            // text must be SessionDto JSON, whose values overwrite the stored ones; a malformed Id
            // makes Guid.Parse throw, and the catch below handles it.
            if (!Guid.TryParse(sessionData, out id))
            {
                var data = JsonConvert.DeserializeObject<SessionDto>(sessionData);
                id = Guid.Parse(data.Id);
                ApplicationSettings.Instance.S3AccessKey = data.S3AccessKey;
                ApplicationSettings.Instance.S3SecretKey = data.S3SecretKey;
                ApplicationSettings.Instance.S3Token = data.S3Token;
                ApplicationSettings.Instance.S3BacketName = data.S3BacketName;
                ApplicationSettings.Instance.S3Region = data.S3Region;
                ApplicationSettings.Instance.S3Url = data.S3Url;
            }

            using var context = StorageFactory.Blobs.AwsS3(ApplicationSettings.Instance.S3AccessKey, ApplicationSettings.Instance.S3SecretKey, ApplicationSettings.Instance.S3Token, ApplicationSettings.Instance.S3BacketName, ApplicationSettings.Instance.S3Region, ApplicationSettings.Instance.S3Url);

            WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("httpPreRequest"));

            // The blob name is the GUID's default string form, lowercase with hyphens. A null
            // result is turned into an exception so that it takes the error path.
            var dataString = await context.ReadTextAsync(id.ToString(), Encoding.UTF8);
            if (dataString == null)
            {
                throw new ApplicationException("Данные не найдены");
            }
            WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("httpDownloaded"));

            var dataInfo = JsonConvert.DeserializeObject<ExchangeData>(dataString);
            // action runs inside the try, so a failure during import sends an error message, and
            // fullComplete isn't sent.
            action?.Invoke(dataInfo);

            WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("fullComplete"));
        }
        catch (Exception ex)
        {
            WeakReferenceMessenger.Default.Send(new DownloadErrorMessage(ex.Message));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Imports the whole goods catalogue. The method is async void, so callers can't await it or
    /// see the result; completion and errors arrive only as messages.
    /// </summary>
    public async void DownloadGoods(string id)
    {
        await DownloadData(id, dataInfo =>
        {

            if (dataInfo.Type != "Goods")
            {
                throw new ApplicationException("Неверный тип данных");
            }

            // The anonymous template fixes the expected payload shape: arrays Goods and Barcodes.
            // Missing properties leave the arrays null, which the next check rejects.
            var data = JsonConvert.DeserializeAnonymousType(dataInfo.Data,
                new
                {
                    Goods = new[]
                        {new {Id = 0, Name = string.Empty, Unit = string.Empty, Price = decimal.Zero, Rest = decimal.Zero}},
                    Barcodes = new[] {new {Id = 0, Name = string.Empty, GoodId = 0}}
                });

            if (data.Goods == null || data.Barcodes == null)
            {
                throw new ApplicationException("Ошибка при разборе данных");
            }

            WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("deleteOldData"));

            // The import uses its own connection, which is disposed when the lambda ends; _db
            // stays separate.
            using var connection = CreateConnection();
            connection.BeginTransaction();

            try
            {
                // Deleting every row of both tables makes the import a full replacement of the
                // catalogue rather than a merge.
                connection.Table<GoodDb>().Delete(b => true);
                connection.Table<BarCodeDb>().Delete(b => true);
                
                WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("insertGoods"));
                WeakReferenceMessenger.Default.Send(new DownloadProgressMaximumMessage(data.Goods.Length));
        
                var index = 0;

                foreach (var g in data.Goods)
                {
                    // SearchName holds the lowercased name, which GetAllGoods matches its
                    // lowercased text filters against.
                    connection.Insert(new GoodDb
                    {
                          Code = g.Id,
                          Name = g.Name,
                          SearchName = g.Name.ToLower(),
                          Unit = g.Unit,
                          Price = g.Price,
                          Rest = g.Rest,
                    });

                    index++;

                    // Progress goes out every 50 inserts. With 120 goods, messages carry 50 and
                    // 100; the final count isn't sent.
                    if (index % 50 == 0)
                    {
                        WeakReferenceMessenger.Default.Send(new DownloadProgressMessage(index));
                    }
                }
        
                WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("insertBarcodes"));
                
                WeakReferenceMessenger.Default.Send(new DownloadProgressMaximumMessage(data.Barcodes.Length));

                index = 0;

                foreach (var b in data.Barcodes)
                {
                    try
                    {
                        // The barcode text is stored as Name, and lookups by barcode match on that
                        // column; GoodCode links the barcode to GoodDb.Code.
                        connection.Insert(new BarCodeDb
                        {
                            Code = b.Id,
                            Name = b.Name,
                            GoodCode = b.GoodId,
                        });
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    index++;

                    if (index % 50 == 0)
                    {
                        WeakReferenceMessenger.Default.Send(new DownloadProgressMessage(index));
                    }
                }
        
                connection.Commit();
            }
            finally
            {
                // If an insert throws before Commit, this Rollback undoes the deletes as well, so
                // the previous catalogue stays in place.
                connection.Rollback();
            }
        });
    }

    /// <summary>
    /// Imports one duty set. The returned true is produced once DownloadData finishes, whatever its
    /// outcome; success or failure is reported through the download messages.
    /// </summary>
    public async Task<bool> DownloadDuty(string id)
    {
        await DownloadData(id, dataInfo =>
        {
            if (dataInfo.Type != "DutySet")
            {
                throw new ApplicationException("Неверный тип данных");
            }

            var data = JsonConvert.DeserializeAnonymousType(dataInfo.Data,
                new
                {
                    Id = string.Empty,
                    Name = string.Empty,
                    Goods = new[] { new { Id = 0, Marks = new [] { string.Empty } } }
                });

            if (data.Goods == null)
            {
                throw new ApplicationException("Ошибка при разборе данных");
            }

            using var connection = CreateConnection();
            connection.BeginTransaction();

            try
            {
                // A set with the same Id is removed together with its rows first, so a reimport
                // replaces it and its checked state is lost.
                connection.Table<DutySetDb>().Delete(d => d.Id == data.Id);
                connection.Table<DutySetGoodRowDb>().Delete(d => d.DutySetId == data.Id);
                connection.Table<DutySetMarkRowDb>().Delete(d => d.DutySetId == data.Id);

                WeakReferenceMessenger.Default.Send(new DownloadStateChangedMessage("insertDutySet"));
                WeakReferenceMessenger.Default.Send(new DownloadProgressMaximumMessage(data.Goods.Length));

                // Created and Updated both get the import time, and every mark starts unchecked.
                connection.Insert(new DutySetDb
                {
                    Id = data.Id,
                    Name = data.Name,
                    Created = DateTime.Now,
                    Updated = DateTime.Now,
                    AllChecked = false
                });

                var index = 0;

                foreach (var good in data.Goods)
                {
                    // This GUID ties each good row to its marks, as GetDutySetsAsync expects.
                    // Progress counts goods, not marks.
                    var goodRowId = Guid.NewGuid().ToString();
                    connection.Insert(new DutySetGoodRowDb { GoodCode = good.Id, Id = goodRowId, DutySetId = data.Id});
                    foreach (var mark in good.Marks)
                    {
                        connection.Insert(new DutySetMarkRowDb
                        {
                            DutySetGoodRowId = goodRowId,
                            DutySetId = data.Id,
                            Id = Guid.NewGuid().ToString(),
                            Mark = mark,
                            Checked = false
                        });
                    }

                    index++;

                    if (index % 50 == 0)
                    {
                        WeakReferenceMessenger.Default.Send(new DownloadProgressMessage(index));
                    }
                }

                connection.Commit();
            }
            finally
            {
                connection.Rollback();
            }
        });

        return true;
    }

    /// <summary>
    /// Same session handling as DownloadData. It writes the payload as the blob named by the GUID,
    /// and outcomes are reported only as UploadCompleteMessage or UploadErrorMessage, because no
    /// exception leaves the method.
    /// </summary>
    async Task UploadData(string sessionData, string dataInfo)
    {
        Guid id;
        try
        {
            if (!Guid.TryParse(sessionData, out id))
            {
                var data = JsonConvert.DeserializeObject<SessionDto>(sessionData);
                id = Guid.Parse(data.Id);
                ApplicationSettings.Instance.S3AccessKey = data.S3AccessKey;
                ApplicationSettings.Instance.S3SecretKey = data.S3SecretKey;
                ApplicationSettings.Instance.S3Token = data.S3Token;
                ApplicationSettings.Instance.S3BacketName = data.S3BacketName;
                ApplicationSettings.Instance.S3Region = data.S3Region;
                ApplicationSettings.Instance.S3Url = data.S3Url;
            }

            using var context = StorageFactory.Blobs.AwsS3(ApplicationSettings.Instance.S3AccessKey, ApplicationSettings.Instance.S3SecretKey, ApplicationSettings.Instance.S3Token, ApplicationSettings.Instance.S3BacketName, ApplicationSettings.Instance.S3Region, ApplicationSettings.Instance.S3Url);

            await context.WriteTextAsync(id.ToString(), dataInfo, Encoding.UTF8);
            
            WeakReferenceMessenger.Default.Send(new UploadCompleteMessage());
        }
        catch (Exception ex)
        {
            WeakReferenceMessenger.Default.Send(new UploadErrorMessage(ex.Message));
        }
    }

    /// <summary>
    /// The payload lists each good's code as Id with its Quantity, wrapped in ExchangeData of type
    /// Set and version 1.
    /// </summary>
    public async Task UploadGoods(string id, GoodsSet set)
    {
        var wsSet = JsonConvert.SerializeObject(new
        {
            Goods = set.Goods.Select(g => new
            {
                Id = g.Code,
                Quantity = g.Quantity
            })
        });

        var dataExchange = JsonConvert.SerializeObject(new ExchangeData
        {
            Id = id, Type = "Set", Version = "1", Data = wsSet
        });

        await UploadData(id, dataExchange);
    }

    public async Task UploadDutySet(string id, DutySet set)
    {
        // Sends every mark with its checked state, under the same DutySet type that DownloadDuty
        // accepts.
        var wsSet = JsonConvert.SerializeObject(new
        {
            Id = set.Id,
            Goods = set.Goods.Select(g => new
            {
                Id = g.Code,
                Marks = g.Marks.Select(m => new {Mark = m.Mark, Checked = m.Checked})
            })
        });

        var dataExchange = JsonConvert.SerializeObject(new ExchangeData
        {
            Id = id,
            Type = "DutySet",
            Version = "1",
            Data = wsSet
        });

        await UploadData(id, dataExchange);
    }

    /// <summary>
    /// Matches the barcode exactly against BarCodeDb.Name and takes the first hit. The result is
    /// null when either the barcode or its good is missing.
    /// </summary>
    public async Task<GoodDb?> GetGoodByBarcodeAsync(string barcode)
    {
        var barCode = Db.Table<BarCodeDb>().FirstOrDefault(b => b.Name == barcode);
        if (barCode != null)
        {
            var goodCode = barCode.GoodCode;
            var good = Db.Table<GoodDb>().FirstOrDefault(g => g.Code == goodCode);
            if (good != null)
            {
                return good;
            }
        }
        
        return null;
    }

    public async Task<GoodDb?> GetGoodByCodeAsync(int goodCode)
    {
        var good = Db.Table<GoodDb>().FirstOrDefault(g => g.Code == goodCode);
        if (good != null)
        {
            return good;
        }

        return null;
    }

    public GoodDb[] GetAllGoods(string filter)
    {
        if (string.IsNullOrEmpty(filter))
        {
            return new GoodDb[] { };
        }

        // An all-digit filter matches names containing those digits or the exact good code. For
        // "123", a good with code 123 matches, and so does one whose name contains "123".
        // int.TryParse fails on values past int.MaxValue and leaves code 0, so such a filter also
        // matches code 0.
        if (filter.All(s => char.IsDigit(s)))
        {
            int.TryParse(filter, out var code);
            return Db.Table<GoodDb>().Where(g => g.SearchName.Contains(filter) || g.Code == code).OrderBy(g => g.SearchName).ToArray();
        }

        // Text filters shorter than 4 characters, or of spaces only, return nothing, which keeps
        // the result lists short.
        if (filter.Length < 4 || string.IsNullOrWhiteSpace(filter))
        {
            return new GoodDb[] { };
        }

        // The filter is lowercased to match SearchName and split on spaces. The length check above
        // guarantees at least one word. The first word narrows the query in SQL, and each further
        // word is checked in memory. For "milk 2.5", SQL finds names containing "milk", and then
        // the names without "2.5" are dropped.
        var filterParts = filter.ToLower().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var one = filterParts[0];

        return Db.Table<GoodDb>().Where(g => g.SearchName.Contains(one)).OrderBy(g => g.SearchName).ToArray().Where(g =>
            filterParts.All(g.SearchName.Contains)).ToArray();
    }

    /// <summary>
    /// Accepts only digit strings of length 4 or more. Barcodes must match exactly, and several
    /// barcodes may point to goods, so results are collected by code and sorted by SearchName.
    /// </summary>
    public GoodDb[] GetAllGoodsByBarcode(string barcode)
    {
        if (string.IsNullOrEmpty(barcode) || barcode.Length < 4 || barcode.Any(s => !char.IsDigit(s)))
        {
            return new GoodDb[] { };
        }

        var goodsCodes = Db.Table<BarCodeDb>().Where(b => b.Name == barcode).ToArray().Select(b => b.GoodCode)
            .ToArray();

        return Db.Table<GoodDb>().Where(g => goodsCodes.Contains(g.Code)).OrderBy(g => g.SearchName).ToArray();
    }

    public ParameterDb[] GetAllParameters()
    {
        return Db.Table<ParameterDb>().ToArray();
    }

    /// <summary>
    /// InsertOrReplace overwrites any stored row with the same primary key.
    /// </summary>
    public void SetParameter(string name, string value)
    {
        Db.InsertOrReplace(new ParameterDb { Name = name, Value = value });
    }

    /// <summary>
    /// Tables are created on a throwaway connection, which is disposed before the long-lived _db is
    /// opened. The flag is set last, so a failure leaves the next call to try again.
    /// </summary>
    public void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        using var connection = CreateConnection();

        connection.CreateTable<GoodDb>();
        connection.CreateTable<BarCodeDb>();
        connection.CreateTable<GoodsSetDb>();
        connection.CreateTable<GoodsSetRowDb>();
        connection.CreateTable<DutySetDb>();
        connection.CreateTable<DutySetGoodRowDb>();
        connection.CreateTable<DutySetMarkRowDb>();
        connection.CreateTable<ParameterDb>();

        _db = CreateConnection();

        _isInitialized = true;
    }

    /// <summary>
    /// Every connection opens the same file in the app data directory. DateTime values are stored
    /// as ticks, so all connections must share that setting to read dates consistently.
    /// </summary>
    SQLiteConnection CreateConnection()
    {
        return new SQLiteConnection(
            Path.Combine(FileSystem.AppDataDirectory, "PrisanixTerminal.db"),
            storeDateTimeAsTicks: true);
    }

    /// <summary>
    /// JSON form of a session string: the blob's GUID as Id plus the S3 connection values copied
    /// into ApplicationSettings.
    /// </summary>
    public class SessionDto
    {
        public string Id { get; set; } 
        public string S3Url { get; set; }
        public string S3AccessKey { get; set; }
        public string S3SecretKey { get; set; }
        public string S3Token { get; set; }
        public string S3Region { get; set; }
        public string S3BacketName { get; set; }
    }
}
